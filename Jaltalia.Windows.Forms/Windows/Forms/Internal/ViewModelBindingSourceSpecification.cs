/*
 * Guard checks that run before binding source operations such as load, new, assign, search and
 * delete; each one throws instead of returning a result. Every entry point rejects a null binding
 * source. Cascaded sources are refused for assign and delete, and for load and new unless the data
 * source is a Type.
 */
using System;
using System.Data;
using Jaltalia.Diagnostics;

namespace Jaltalia.Windows.Forms.Internal
{
	internal static class ViewModelBindingSourceSpecification
	{
		private static void CheckBusinessEntityNewOrLoad(ViewModelBindingSource bindingSource, string operation)
		{
			if (bindingSource == null)
				throw new ArgumentNullException(nameof(bindingSource));

			// A DataSource that is a Type skips both the cascade check and the save attempt.
			if (bindingSource.DataSource is Type)
				return;

			CheckNotCascaded(bindingSource, operation);

			// A false result from saving becomes an OperationCanceledException, so the load or new
			// operation stops.
			if (!SaveChanges(bindingSource))
				throw new OperationCanceledException();
		}

		private static void CheckNotCascaded(ViewModelBindingSource bindingSource, string operation)
		{
			if (bindingSource.IsCascaded)
				throw new InvalidOperationException(FormErrors.BindingSourceIsCascaded.FormatWith(operation));
		}

		private static bool SaveChanges(ViewModelBindingSource bindingSource)
		{
			// Saving is attempted only at runtime and only for the main binding source; in every
			// other case it counts as success.
			return !EnvironmentHelper.IsRuntimeMode ||
					!bindingSource.IsMain ||
					bindingSource.ViewModelChecked.TryToSaveChanges(false, null, false);
		}
		internal static void CheckBusinessEntityAssignable(ViewModelBindingSource bindingSource)
		{
			if (bindingSource == null)
				throw new ArgumentNullException(nameof(bindingSource));

			CheckNotCascaded(bindingSource, FormMessages.Assign);
		}
		internal static void CheckBusinessEntityLoad(ViewModelBindingSource bindingSource)
		{
			CheckBusinessEntityNewOrLoad(bindingSource, FormMessages.Load);
		}
		internal static void CheckBusinessEntityNew(ViewModelBindingSource bindingSource)
		{
			CheckBusinessEntityNewOrLoad(bindingSource, FormMessages.New);
		}
		internal static void CheckBusinessEntitySearch(ViewModelBindingSource bindingSource)
		{
			if (bindingSource == null)
				throw new ArgumentNullException(nameof(bindingSource));

			// A cascaded source can be searched only once the view model has a root entity.
			if (bindingSource.IsCascaded && bindingSource.ViewModelChecked.RootEntity == null)
				throw new InvalidOperationException(FormErrors.NoEntityLoaded);
		}
		internal static void CheckBusinessEntityDelete(ViewModelBindingSource bindingSource)
		{
			if (bindingSource == null)
				throw new ArgumentNullException(nameof(bindingSource));

			CheckNotCascaded(bindingSource, FormMessages.Delete);
		}
		internal static void CheckCascadedBinding(ViewModelBindingSource bindingSource)
		{
			if (bindingSource == null)
				throw new ArgumentNullException(nameof(bindingSource));

			// A null or empty DataMember is rejected.
			if (bindingSource.DataMember.IsNullOrEmpty())
				throw new NoNullAllowedException(JaltaliaErrors.EmptyProperty.FormatWith(bindingSource.GetType().Name, "DataMember"));
		}
		internal static void EnsureBusinessEntityType(ViewModelBindingSource bindingSource)
		{
			if (bindingSource == null)
				throw new ArgumentNullException(nameof(bindingSource));

			// Throws when no business entity type is set.
			if (bindingSource.BusinessEntityType == null)
				throw new InvalidOperationException(FormErrors.BindingSourceMissesDataSource);
		}
	}
}
