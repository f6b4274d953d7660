/*
 * Builds the generalization edges for one class node. It adds one edge to the base type when
 * ClassNodeInfo.BaseType is set, and one dashed edge for each interface in NotInheritedInterfaces.
 * All of these edges have an Empty head and no tail. GetAssociationInfos returns the base edge
 * first and the interface edges after it, for ClassAssociationDictionary to merge.
 */
using System.Collections.Generic;
using Jaltalia.Visualization;

namespace Jaltalia.PersistenceFramework.Visualization.Internal.ClassDiagram
{
	/// <summary>
	/// This class provides inheritance helper.
	/// </summary>
	internal sealed class ClassInheritanceHelper
	{
		private readonly ClassNodeInfo classNodeInfo;
		private const ArrowType arrowHeadType = ArrowType.Empty;
		private const ArrowType arrowTailType = ArrowType.None;

		internal ClassInheritanceHelper(ClassNodeInfo classNodeInfo)
		{
			this.classNodeInfo = classNodeInfo;
		}

		internal IEnumerable<ClassAssociationInfo> GetAssociationInfos()
		{
			IList<ClassAssociationInfo> infos = new List<ClassAssociationInfo>();

			AddBaseTypeToList(infos);

			AddInterfacesToList(infos);

			return infos;
		}

		private void AddInterfacesToList(IList<ClassAssociationInfo> infos)
		{
			foreach (var inheritedInterfaceType in classNodeInfo.NotInheritedInterfaces)
			{
				infos.Add(new ClassAssociationInfo
				{
					SourceName = classNodeInfo.UnderlyingType.GetTypeNameForClassDiagram(false),
					TargetName = inheritedInterfaceType.GetTypeNameForClassDiagram(false),
					EdgeStyleType = EdgeStyleType.Dashed,
					ArrowHeadType = arrowHeadType,
					ArrowTailType = arrowTailType
				});
			}
		}

		/// <summary>
		/// The check reads classNodeInfo.BaseType, but the target name comes from
		/// UnderlyingType.BaseType. The edge style is left at its default, so CheckInheritance,
		/// which compares styles, treats it differently from the dashed interface edges.
		/// </summary>
		private void AddBaseTypeToList(IList<ClassAssociationInfo> infos)
		{
			if (classNodeInfo.BaseType != null)
			{
				infos.Add(new ClassAssociationInfo
				{
					ArrowHeadType = arrowHeadType,
					ArrowTailType = arrowTailType,
					SourceName = classNodeInfo.UnderlyingType.GetTypeNameForClassDiagram(false),
					TargetName = classNodeInfo.UnderlyingType.BaseType.GetTypeNameForClassDiagram(false)
				});
			}
		}
	}
}
