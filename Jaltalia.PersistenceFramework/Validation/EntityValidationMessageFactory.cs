using System;

namespace Jaltalia.PersistenceFramework.Validation
{
	/// <summary>
	/// A message factory for business entities
	/// </summary>
	internal sealed class EntityValidationMessageFactory : EntityValidationMessageFactoryBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="entity"></param>
		internal EntityValidationMessageFactory(PersistenceFramework.Internal.BusinessEntityBase entity)
			: base(entity)
		{
		}

		/// <summary>
		/// Decides whether a validation message should be shown
		/// </summary>
		/// <param name="helper"></param>
		/// <param name="property"></param>
		/// <param name="exception"></param>
		/// <returns></returns>
		internal override sealed bool ShouldShow(PersistenceFramework.Internal.IDataContextHelper helper, string property, Exception exception)
		{
			if (!property.IsNullOrEmpty())
			{
				// Mirrored members show their error only when the reference has an LCID field; all
				// other properties, and errors without a property, are shown.
				var mirroredMemberInfo = helper.GetMemberInformation(property) as PersistenceFramework.Internal.IMirroredMemberInfo;

				if (mirroredMemberInfo != null)
				{
					return mirroredMemberInfo.ReferenceInfo.LcidField != null;
				}
			}

			return true;
		}
	}
}
