/*
 * Builds the popup filter of a selector lookup from the typed text. It uses a Contains test on
 * either every lookup column or one search column, then merges that with any cascading criteria
 * and passes both through the repository item's popup filter event.
 */
namespace Jaltalia.Windows.Forms.Controls.Internal
{
	using System;
	using System.Linq;
	using DevExpress.Data.Filtering;
	using DevExpress.XtraEditors.ListControls;

	/// <summary>
	/// Adapter für eine Suchliste mit wahlweiser Spaltenauswahl.
	/// <seealso cref="SelectorLookupEdit"/>
	/// </summary>
	internal sealed class SelectorLookupListDataAdapter : LookUpListDataAdapter
	{
		public SelectorLookupListDataAdapter(SelectorRepositoryItemLookupEdit repositoryItemLookupEdit)
			: base(repositoryItemLookupEdit)
		{
		}

		internal new SelectorRepositoryItemLookupEdit Item => (SelectorRepositoryItemLookupEdit)base.Item;

		protected override CriteriaOperator CreateFilterCriteria(CriteriaOperator criteria)
		{
			// With no typed text, the base filtering is used unchanged.
			if (FilterPrefix.IsNullOrEmpty())
			{
				return base.CreateFilterCriteria(criteria);
			}

			// For example, with columns Name and City and the typed text "ab", this gives
			// Contains(Name, 'ab') Or Contains(City, 'ab').
			var filterCriteria = Item.SearchAllColumns
				? CriteriaOperator.Or(Item.Columns.OfType<DevExpress.XtraEditors.Controls.LookUpColumnInfo>().Select(column => GetColumnFilter(column.FieldName)))
				: GetColumnFilter(FilterField);

			return IsCascadingLookup
				? Item.RaisePopupFilter(filterCriteria, CriteriaOperator.And(criteria, Item.CascadingCriteria))
				: Item.RaisePopupFilter(filterCriteria, criteria);
		}

		/// <summary>
		/// The owner editor's AutoSearchColumnName takes precedence over the base search field.
		/// </summary>
		public override string FilterField => (Item.OwnerEdit as SelectorLookupEdit)?.AutoSearchColumnName ?? base.FilterField;

		private FunctionOperator GetColumnFilter(string fieldName)
		{
			return new FunctionOperator(FunctionOperatorType.Contains, new OperandProperty(fieldName), FilterPrefix);
		}
	}
}
