using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework
{	public interface IReferenceInfo : IReferenceMemberInfo, IMemberInfo
	{	/// <summary>Defines the mapping between the references local properties and the requierd to evaluate a key based on the supplied data.</summary>
		/// <summary>
		/// Key fields on this side and on the referenced side pair up in order, so both must keep
		/// the same order.
		/// </summary>
		IEnumerable<IFieldInfo> MyKeyDefinition { get; }

		/// <summary>Defines the mapping between the references remote properties and the key that has been evaluated from <see cref="MyKeyDefinition"/> based on the supplied data.</summary>
		IEnumerable<IFieldInfo> TheirKeyDefinition { get; }

		/// <summary>
		/// Null when the reference has no locale field.
		/// </summary>
		IFieldInfo? LcidField { get; }

		#region Methods
		/// <summary>Returns all entities referenced by a specific entity as an <see cref="IBusinessEntityList"/>.</summary>
		/// <param name="entity">The entity that defines the associated list.</param>
		IBusinessEntityList? GetList(IBusinessEntity entity);

		/// <summary>Returns the entity referenced by a specific entity.</summary>
		/// <param name="entity">The entity that defines the associated (referenced) entity.</param>
		IBusinessEntity? GetValue(IBusinessEntity entity);

		/// <summary>
		/// Sets the referenced entity on the given entity.
		/// </summary>
		void SetValue(IBusinessEntity entity, IBusinessEntity value);
		#endregion
	}
}
