/*
 * Base for commands that reorder items in a BindingSource sorted ascending on one numeric
 * property. It moves items by exchanging their values of that property, and moving needs Edit
 * permission.
 */
namespace Jaltalia.Windows.Forms.Commands
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using Jaltalia.Reflection;
	using Security;

	public abstract class MoveCommandBase : BindingSourceCommandBase
	{
		/// <summary>
		/// The sort property's type is compared by type handle against these numeric types; any
		/// other type leaves the command disabled.
		/// </summary>
		private static readonly ICollection<RuntimeTypeHandle> supportedTypes = new RuntimeTypeHandle[]
		{
			typeof(Byte).TypeHandle,
			typeof(Int16).TypeHandle,
			typeof(Int32).TypeHandle,
			typeof(Int64).TypeHandle,
			typeof(SByte).TypeHandle,
			typeof(UInt16).TypeHandle,
			typeof(UInt32).TypeHandle,
			typeof(UInt64).TypeHandle,
			typeof(Single).TypeHandle,
			typeof(Double).TypeHandle,
			typeof(Decimal).TypeHandle
		};

		protected MoveCommandBase()
		{
		}

		private string SortPropertyName
		{
			get
			{
				if (BindingSource == null)
				{
					return null;
				}

				// BindingSourceChecked cannot throw here because a null source already returned.
				if (BindingSourceChecked.SortProperty == null)
				{
					return null;
				}

				return BindingSourceChecked.SortProperty.Name;
			}
		}

		internal override EntityPermission RequiredPermission => EntityPermission.Edit;

		/// <summary>
		/// A move needs at least two items and an ascending sort on a supported property.
		/// </summary>
		protected internal override bool IsTargetReady => base.IsTargetReady
			&& !SortPropertyName.IsNullOrEmpty() && BindingSourceChecked.Count > 1
			&& BindingSourceChecked.SortDirection == ListSortDirection.Ascending
			&& supportedTypes.Contains(BindingSourceChecked.SortProperty.PropertyType.TypeHandle);

		internal void SwapListItems(object first, object second)
		{
			var propertyName = SortPropertyName;
			if (propertyName != null)
			{
				// For example, values 3 and 4 become 4 and 3; without a sort property nothing
				// changes.
				var firstSortValue = first.GetPropertyValue<object>(propertyName);
				var secondSortValue = second.GetPropertyValue<object>(propertyName);
				first.SetPropertyValue(propertyName, secondSortValue);
				second.SetPropertyValue(propertyName, firstSortValue);
			}
		}
	}
}
