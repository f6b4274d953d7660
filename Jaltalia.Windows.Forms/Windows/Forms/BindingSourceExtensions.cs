using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework;

namespace Jaltalia.Windows.Forms
{
	/// <summary>Provides additional <see cref="BindingSource"/> methods.</summary>
	public static class BindingSourceExtensions
	{
		/// <summary>
		/// Builds the error thrown by both Locate overloads, naming the item and the short type
		/// name of the bound list so the message shows which list was searched.
		/// </summary>
		static Exception LocateFailed(BindingSource bindingSource, string itemName)
		{
			return new InvalidFilterCriteriaException(
				FormErrors.LocateFailed.FormatWith(itemName, TypeDisplayHelper.GetShortTypeNameWithParameters(bindingSource.List.GetType())));
		}

		/// <summary>See <see cref="TryLocate(BindingSource,IBusinessEntity)"/> for details.</summary>
		/// <exception cref="InvalidFilterCriteriaException">Thrown if the item cannot be located.</exception>
		public static void Locate(this BindingSource bindingSource, IBusinessEntity businessEntity)
		{
			if (!TryLocate(bindingSource, businessEntity))
			{
				throw LocateFailed(bindingSource, businessEntity.DisplayName);
			}
		}

		/// <summary>
		/// Position is set first; the second assignment below runs only when Current does not
		/// already equal the expected item afterwards.
		/// </summary>
		static void SetPosition(BindingSource bindingSource, int position, object expected)
		{
			bindingSource.Position = position;

			if (expected.Equals(bindingSource.Current))
			{
				return;
			}

			/* We call this method a second time because in certain situations the first setting will
			 * not change the binding source result because it already had a position value of the specified value.
			 * When this happens the grid will not refresh itself correctly thus we need to trigger a refresh ourselves.
			 * That's the reason why we call it a second time.
			 */
			bindingSource.Position = position;
		}

		/// <summary>
		/// Sets <see cref="BindingSource.Position"/> to <paramref name="businessEntity"/>. If the entity cannot be found
		/// in the list of <see cref="BindingSource.List"/> false is returned.
		/// </summary>
		/// <remarks>Sets <see cref="BindingSource.Position"/> locating <paramref name="businessEntity"/> using <see cref="IBusinessEntity.FastInContext"/>.</remarks>
		/// <param name="bindingSource">The <see cref="BindingSource"/> to search. Cannot be null.</param>
		/// <param name="businessEntity">The item to locate.</param>
		/// <exception cref="ArgumentNullException">Thrown if <paramref name="bindingSource"/> or <paramref name="businessEntity"/> is null.</exception>
		public static bool TryLocate(this BindingSource bindingSource, IBusinessEntity businessEntity)
		{
			// Both arguments are checked before the list is touched; an empty list returns false
			// without resolving any context.
			if (bindingSource == null) throw new ArgumentNullException(nameof(bindingSource));
			if (businessEntity == null) throw new ArgumentNullException(nameof(businessEntity));

			if (bindingSource.List.Count == 0)
			{
				return false;
			}

			// The context is taken from the first list item, so all items are taken to share one
			// context; an empty list already returned false, but a first item that is not an
			// IBusinessEntity makes this line throw.
			var dataContext = (bindingSource.List[0] as IBusinessEntity).Context;
			// The entity is brought into the list's context first, because IndexOf would not find
			// an instance held in another context.
			var entity = businessEntity.FastInContext(dataContext);
			var index = bindingSource.List.IndexOf(entity);

			if (index < 0)
			{
				return false;
			}

			SetPosition(bindingSource, index, entity);
			return true;
		}

		/// <summary>See <see cref="TryLocate(BindingSource,object)"/> for details.</summary>
		/// <exception cref="InvalidFilterCriteriaException">Thrown if the item cannot be located.</exception>
		public static void Locate(this BindingSource bindingSource, object item)
		{
			if (!TryLocate(bindingSource, item))
			{
				throw LocateFailed(bindingSource, item?.ToString());
			}
		}

		/// <summary>
		/// Sets <see cref="BindingSource.Position"/> to <paramref name="item"/>. If the item cannot be found
		/// in the list of <see cref="BindingSource.List"/> false is returned.
		/// </summary>
		/// <param name="bindingSource">The <see cref="BindingSource"/> to search. Cannot be null.</param>
		/// <param name="item">The item to locate.</param>
		/// <exception cref="ArgumentNullException">Thrown if <paramref name="bindingSource"/> or <paramref name="item"/> is null.</exception>
		public static bool TryLocate(this BindingSource bindingSource, object item)
		{
			if (bindingSource == null) throw new ArgumentNullException(nameof(bindingSource));
			if (item == null) throw new ArgumentNullException(nameof(item));

			// Business entities go through the context-aware overload; everything else is matched
			// with Equals.
			if (item is IBusinessEntity businessEntity)
			{
				return TryLocate(bindingSource, businessEntity);
			}

			int index = -1;
			var items = bindingSource.List;
			// Linear search that stops at the first match, so with duplicates the lowest index
			// wins.
			for (int i = 0; i < items.Count; i++)
			{
				if (item.Equals(items[i]))
				{
					index = i;
					break;
				}
			}

			if (index < 0)
			{
				return false;
			}

			SetPosition(bindingSource, index, item);
			return true;
		}

		/// <summary>Checks whether <paramref name="entity"/> is identical to <see cref="BindingSource.Current"/>.</summary>
		/// <remarks>Does not use entity equality comparison. Therefore the method can return False, while comparing the two entites with <see cref="Equals(object,object)"/> returns true.</remarks>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static bool IsCurrentEntity(this BindingSource bindingSource, IBusinessEntity entity)
		{
			if (bindingSource == null)
				throw new ArgumentNullException(nameof(bindingSource));

			// Reference check first; it also returns true when both entity and Current are null.
			if (entity == bindingSource.Current)
				return true;

			// Otherwise two entities count as current when their runtime types match exactly and
			// their keys are equal; a subclass instance with the same key does not match.
			if (bindingSource.Current is IBusinessEntity currentEntity && 
				entity != null && 
				currentEntity.GetType() == entity.GetType() && 
				currentEntity.Key == entity.Key)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Follows chained BindingSources through DataSource until it finds a Type (true) or
		/// reaches a non-BindingSource or null (false).
		/// </summary>
		internal static bool IsBoundToType(this BindingSource bindingSource)
		{ // recursive
			if (bindingSource == null)
			{
				return false;
			}
			if (bindingSource.DataSource is Type)
			{
				return true;
			}
			return IsBoundToType(bindingSource.DataSource as BindingSource);
		}
	}
}
