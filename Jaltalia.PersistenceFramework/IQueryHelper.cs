using Jaltalia.Data.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;

namespace Jaltalia.PersistenceFramework
{	public interface IQueryHelper
	{	IEnumerable<IMemberInfo> AllMembers { get; }
		/// <summary>
		/// Null when the table has no auto-increment column.
		/// </summary>
		IFieldInfo? AutoIncrementField { get; }
		IEnumerable<IFieldInfo> DatabaseFields { get; }
		IEnumerable<IMemberInfo> EntityProperties { get; }

		/// <summary>Returns the type of the entity.</summary>
		Type EntityType { get; }

		/// <summary>Returns the interface type of the entity if any, or the entity type itself.</summary>
		Type InterfaceType { get; }

		/// <summary>
		/// Classification flags of the entity's table.
		/// </summary>
		bool IsAggregated { get; }
		bool IsCaseSensitive { get; }
		bool IsLocalizationTable { get; }
		bool IsMaster { get; }
		bool IsReadOnly { get; }
		bool IsSetup { get; }
		bool IsTransactional { get; }
		bool IsTenantAware { get; }
		bool HasTenantMember { get; }

		/// <summary>Returns all fields that belong to a primary key regardless of its origin (physically or calculated).</summary>
		IEnumerable<IFieldInfo> PrimaryKeyFields { get; }

		/// <summary>Returns all members referencing another business entity. Implementation depends on inheriting classes.</summary>
		IEnumerable<IReferenceInfo> References { get; }

		/// <summary>Returns the top-most inherit of the entity.</summary>
		Type RootType { get; }

		/// <summary>
		/// Null when keys are not taken from a sequence.
		/// </summary>
		ISequenceInfo? SequenceInfo { get; }

		/// <summary>Identifies the origin (database and schema qualified name) of an entity (in repository).</summary>
		TableIdentifier TableIdentifier { get; }

		#region Methods
		/// <summary>Creates an <see cref="EntityKey"/> for an instance of <see cref="IBusinessEntity"/>.</summary>
		/// <param name="keyParts">Defines the key parts to be included in the <see cref="EntityKey"/>.</param>
		EntityKey CreateEntityKey(params Object[] keyParts);

		/// <summary>Creates an <see cref="EntityKey"/> for an instance of <see cref="IBusinessEntity"/>.</summary>
		/// <param name="key">Defines the source <see cref="EntityKey"/>.
		/// The count of key parts in this instance must match the number of <see cref="PrimaryKeyFields">PrimaryKeyFields</see>.</param>
		EntityKey CreateEntityKey(EntityKey key);

		/// <summary>Returns the member name of an entity in the appropriate object graph.</summary>
		/// <param name="memberName">A member name is case sensitive, may use the default binding flags.</param>
		/// <exception cref="InvalidOperationException">Ambiguous match(es) found.</exception>
		IMemberInfo? GetMemberInformation(string memberName);

		/// <summary>Applies captions from UML and fills in the columns from <see cref="EntityType"/>.</summary>
		/// <param name="table">The table to which the captions have to be applied.</param>
		/// <param name="useMemberNames">Determines wether to use the member names instead of their display name from attributes, used for test cases only.</param>
		void ApplyCaptions(DataTable table, bool useMemberNames = false);
		#endregion
	}
}
