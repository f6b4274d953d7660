/*
 * Uses reflection to gather what a class diagram node for one type shows: its name, its base type
 * within the same namespace, its entity interfaces, its declared methods, and its members split
 * into plain values and entity-valued ones. Everything except BaseType is computed once in the
 * constructor. Interfaces is materialized to a list, while Methods and the two member sets are
 * lazy queries that are re-evaluated on each enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jaltalia.ComponentModel;
using Jaltalia.Visualization;

namespace Jaltalia.PersistenceFramework.Visualization.Internal.ClassDiagram
{
	internal abstract class ClassNodeInfoPropertiesBase
	{
		/// <summary>
		/// Compared with the runtime class name of each IMemberInfo, not with the member name.
		/// Members matching these are left out of both member sets.
		/// </summary>
		private static readonly ICollection<string> autoDateFields = new[] { "CreationDateTimeMemberInfo", "CreationUserMemberInfo", "LastChangeDateTimeMemberInfo", "LastChangeUserMemberInfo", "NullableCreationDateTimeMemberInfo", "NullableLastChangeDateTimeMemberInfo" };

		internal ClassNodeInfoPropertiesBase(Type classType, ClassDiagramOptions options)
		{
			UnderlyingType = classType;

			Options = options;

			NodeName = classType.GetTypeNameForClassDiagram(false);

			Helper = new ClassQueryHelper(classType);

			// Helper must be assigned before the member queries are built, because they read it.
			Interfaces = GetInterfaces();

			Methods = GetMethods();

			PropertyMembers = GetPropertyMembers();

			PropertyMembersOfTypeEntity = GetPropertyMembersOfTypeEntity();
		}

		internal string NodeName { get; }

		internal ClassQueryHelper Helper { get; }

		internal static Shape NodeShape { get; } = new Shape(ShapeType.None);

		internal bool IsInterface => UnderlyingType.IsInterface;

		internal bool IsAbstract => UnderlyingType.IsAbstract;

		internal Type UnderlyingType { get; private set; }

		/// <summary>
		/// Returns null unless the base type lives in the same assembly and namespace. For example,
		/// a base of object or a framework base type gives no inheritance edge.
		/// </summary>
		internal Type BaseType
		{
			get
			{
				if (UnderlyingType.BaseType == null || UnderlyingType.BaseType.Assembly != UnderlyingType.Assembly || UnderlyingType.BaseType.Namespace != UnderlyingType.Namespace)
				{
					return null;
				}

				return UnderlyingType.BaseType;
			}
		}

		internal IEnumerable<Type> Interfaces
		{
			get;
		}

		internal IEnumerable<MethodInfo> Methods
		{
			get;
		}

		internal IEnumerable<IMemberInfo> PropertyMembers
		{
			get;
		}

		internal IEnumerable<IMemberInfo> PropertyMembersOfTypeEntity
		{
			get;
		}

		internal ClassDiagramOptions Options
		{
			get;
		}

		private IEnumerable<Type> GetInterfaces()
		{
			// Includes interfaces inherited through base types, filtered to entity interfaces from
			// the same assembly and namespace and ordered by name.
			var inheritedInterfaces = UnderlyingType.GetInterfaces().Where(interfaceType => interfaceType.Namespace == UnderlyingType.Namespace
				&& interfaceType.Assembly == UnderlyingType.Assembly && typeof(IBusinessEntity).IsAssignableFrom(interfaceType)).OrderBy(item => item.Name);

			return inheritedInterfaces.ToList();
		}

		private IEnumerable<MethodInfo> GetMethods()
		{
			// GetMethods() returns public members only. Keeping DeclaringType equal to the type
			// drops inherited methods, and IsSpecialName drops property accessors and operators.
			return UnderlyingType.GetMethods().Where(method => method.DeclaringType == UnderlyingType && !method.IsSpecialName).OrderBy(method => method.Name);
		}

		private IEnumerable<IMemberInfo> GetPropertyMembers()
		{
			// The two member sets use opposite predicates over the same non-automatic members, so
			// each such member lands in exactly one of them.
			var propertyMembers = Helper.AllMembers.Where(member => !autoDateFields.Contains(member.GetType().Name) && !typeof(IBusinessEntity).IsAssignableFrom(member.MemberType)
				&& !typeof(IEnumerable<IBusinessEntity>).IsAssignableFrom(member.MemberType)
				&& !Helper.References.Contains(member))
				.OrderBy(member => member.MemberName);

			return propertyMembers;
		}

		private IEnumerable<IMemberInfo> GetPropertyMembersOfTypeEntity()
		{
			var propertyMembers = Helper.AllMembers.Where(member => !autoDateFields.Contains(member.GetType().Name) && (typeof(IBusinessEntity).IsAssignableFrom(member.MemberType)
				|| typeof(IEnumerable<IBusinessEntity>).IsAssignableFrom(member.MemberType)
				|| Helper.References.Contains(member)))
				.OrderBy(member => member.MemberName);

			return propertyMembers;
		}
	}
}
