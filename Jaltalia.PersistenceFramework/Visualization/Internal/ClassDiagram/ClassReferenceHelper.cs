/*
 * Builds reference edges, with a Vee tail and no head, from one class node to the entity types its
 * own members point to. A single entity member gives one edge to its type, and a collection member
 * gives one edge per generic argument. Targets outside the node's assembly and namespace are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Visualization;

namespace Jaltalia.PersistenceFramework.Visualization.Internal.ClassDiagram
{
	/// <summary>
	/// This class will identify the referenced types of the given node info.
	/// </summary>
	internal sealed class ClassReferenceHelper
	{
		private const ArrowType arrowTailType = ArrowType.Vee;
		private const ArrowType arrowHeadType = ArrowType.None;
		private readonly ClassNodeInfoProperties classNodeInfo;

		internal ClassReferenceHelper(ClassNodeInfoProperties classNodeInfo)
		{
			this.classNodeInfo = classNodeInfo;
		}

		internal IEnumerable<ClassAssociationInfo> GetAssociationInfos()
		{
			IList<ClassAssociationInfo> infos = new List<ClassAssociationInfo>();

			foreach (var member in this.classNodeInfo.NotInheritedPropertyMembersOfTypeEntity)
			{
				AddReferenceIfNotPresent(member, infos);
			}

			return infos;
		}

		private void AddReferenceIfNotPresent(IMemberInfo memberInfo, IList<ClassAssociationInfo> infos)
		{
			// Skips the member when an edge from this node to the member type's name already
			// exists. For a collection member that name is the collection type's name, not the
			// element type's.
			if (infos.Any(info =>
			{
				if (info.ArrowTailType == ArrowType.Vee || info.ArrowTailType == ArrowType.Normal)
				{
					if (info.SourceName == classNodeInfo.NodeName)
					{
						return info.TargetName == memberInfo.MemberType.GetTypeNameForClassDiagram(false);
					}
				}

				return false;
			}))
			{
				return;
			}

			// Covariance lets List<Order> pass this test when Order implements IBusinessEntity.
			if (typeof(IEnumerable<IBusinessEntity>).IsAssignableFrom(memberInfo.MemberType))
			{
				AddGenericMember(memberInfo, infos);
			}
			else
			{
				AddMember(memberInfo.MemberType, infos);
			}
		}

		private void AddGenericMember(IMemberInfo memberInfo, IList<ClassAssociationInfo> infos)

		{
			// A type without generic arguments, such as an array, yields no edges here.
			foreach (var genericType in memberInfo.MemberType.GetGenericArguments())
			{
				AddMember(genericType, infos);
			}
		}

		private void AddMember(Type type, IList<ClassAssociationInfo> infos)
		{
			// Keeps the edge only when the target type is in the node's own assembly and
			// namespace.
			if (type.Assembly == classNodeInfo.UnderlyingType.Assembly && type.Namespace == classNodeInfo.UnderlyingType.Namespace)
			{
				infos.Add(new ClassAssociationInfo
				{
					ArrowHeadType = arrowHeadType,
					ArrowTailType = arrowTailType,
					SourceName = classNodeInfo.NodeName,
					TargetName = type.GetTypeNameForClassDiagram(false)
				});
			}
		}
	}
}
