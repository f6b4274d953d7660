/*
 * Gives diagram code a single view of a type's members, references, root type and table, whether
 * or not a query helper exists for the type. The constructor calls QueryHelper.GetHelper. If that
 * throws InvalidCastException, the type's own public properties become UserDefinedMemberInfo
 * entries, References is empty, IsAggregated is false, RootType is the type itself and
 * TableIdentifier is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jaltalia.ComponentModel;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Visualization.Internal.ClassDiagram
{
	internal sealed class ClassQueryHelper
	{
		private readonly IQueryHelper queryHelper;
		private readonly Type type;
		private readonly IEnumerable<IMemberInfo> helperMemberInfos;

		internal ClassQueryHelper(Type type)
		{
			this.type = type;

			// Only InvalidCastException is caught here; any other exception propagates out of the
			// constructor.
			try
			{
				queryHelper = QueryHelper.GetHelper(type);
				IsSoftwareFactoryGenerated = true;
			}
			catch (InvalidCastException)
			{
				IsSoftwareFactoryGenerated = false;
				// Filled only on this path. queryHelper stays null here, which is why every
				// property checks IsSoftwareFactoryGenerated before using it.
				helperMemberInfos = GetMemberInfoList();
			}
		}

		internal bool IsSoftwareFactoryGenerated { get; }

		internal IEnumerable<IMemberInfo> AllMembers
		{
			get
			{
				if (!IsSoftwareFactoryGenerated)
				{
					return helperMemberInfos;
				}

				return queryHelper.AllMembers;
			}
		}

		internal bool IsAggregated
		{
			get
			{
				return IsSoftwareFactoryGenerated && queryHelper.IsAggregated;
			}
		}

		internal IEnumerable<IReferenceInfo> References
		{
			get
			{
				if (!IsSoftwareFactoryGenerated)
				{
					return Enumerable.Empty<IReferenceInfo>();
				}

				return queryHelper.References;
			}
		}

		internal Type RootType
		{
			get
			{
				if (!IsSoftwareFactoryGenerated)
				{
					return type;
				}

				return queryHelper.RootType;
			}
		}

		internal TableIdentifier TableIdentifier
		{
			get
			{
				if (!IsSoftwareFactoryGenerated)
				{
					return null;
				}

				return queryHelper.TableIdentifier;
			}
		}

		private IEnumerable<IMemberInfo> GetMemberInfoList()
		{
			IList<IMemberInfo> memberInformation = new List<IMemberInfo>();

			foreach (var property in GetAllPropertyInfos())
			{
				memberInformation.Add(new UserDefinedMemberInfo(property));
			}

			return memberInformation;
		}

		private IEnumerable<PropertyInfo> GetAllPropertyInfos()
		{
			// GetProperties() returns public properties only, and the DeclaringType test drops
			// inherited ones.
			var properties = type.GetProperties().Where(property => !property.IsSpecialName && property.DeclaringType == type);

			return properties;
		}
	}
}
