/*
 * Repository item for the selector lookup editor. It registers itself under a custom editor name
 * and creates the filtering adapter. It exposes protected base members that the adapter calls,
 * copies its own settings on Assign, and restores the sort column whenever the sort is cleared.
 */
namespace Jaltalia.Windows.Forms.Controls
{
	using System.ComponentModel;
	using DevExpress.XtraEditors.Controls;
	using DevExpress.XtraEditors.ListControls;
	using DevExpress.XtraEditors.Registrator;
	using DevExpress.XtraEditors.Repository;
	using Jaltalia.Windows.Forms.Controls.Internal;

	/// <summary>
	/// Repository item for a lookup control that can optionally search the entered text in all columns.
	/// <seealso cref="SelectorLookupListDataAdapter"/>
	/// </summary>
	public class SelectorRepositoryItemLookupEdit : RepositoryItemLookUpEdit
	{
		/// <summary>
		/// Key under which the editor is registered and which EditorTypeName reports.
		/// </summary>
		public const string CustomEditName = "SelectorLookupEdit";
		/// <summary>
		/// Last non-negative sort column index; -1 until EndInit or the first change.
		/// </summary>
		private int savedSortColumnIndex = -1;

		public SelectorRepositoryItemLookupEdit()
		{
			TextEditStyle = TextEditStyles.Standard;
		}

		protected override void CreateLookAndFeel()
		{
			// Registration runs before the base look-and-feel setup, so every instance ensures its
			// editor name is known.
			RegisterCustomEdit();
			base.CreateLookAndFeel();
		}

		protected override LookUpListDataAdapter CreateDataAdapter()
		{
			return new SelectorLookupListDataAdapter(this);
		}

		/// <summary>
		/// These internal wrappers give the adapter access to protected base members, such as the
		/// popup filter event and the cascading criteria.
		/// </summary>
		internal new SelectorLookupListDataAdapter DataAdapter => (SelectorLookupListDataAdapter)base.DataAdapter;
		internal string GetValueDisplayText(DevExpress.Utils.FormatInfo format, object displayValue) => base.GetValueDisplayText(format, displayValue);
		internal DevExpress.Utils.FormatInfo ActiveFormat => base.ActiveFormat;
		internal DevExpress.Data.Filtering.CriteriaOperator RaisePopupFilter(DevExpress.Data.Filtering.CriteriaOperator searchCriteria, DevExpress.Data.Filtering.CriteriaOperator criteria) => base.RaisePopupFilter(searchCriteria, criteria);
		internal DevExpress.Data.Filtering.CriteriaOperator CascadingCriteria => base.CascadingCriteria;

		/// <summary>
		/// Soll der eingegebene Text in allen Spalten gesucht werden
		/// </summary>
		[Category("Data")]
		[DefaultValue(false)]
		[Description("Soll der eingegebene Text in allen Spalten gesucht werden")]
		public bool SearchAllColumns { get; set; }

		/// <summary>
		/// Matches the value set in the constructor, so the designer does not serialize the
		/// default.
		/// </summary>
		[DefaultValue(TextEditStyles.Standard)]
		public override TextEditStyles TextEditStyle
		{
			get => base.TextEditStyle;
			set => base.TextEditStyle = value;
		}

		public override string EditorTypeName => CustomEditName;

		public static void RegisterCustomEdit()
		{
			// Registration is added only when the name is missing or points to another editor
			// type, so repeated calls add nothing.
			if (EditorRegistrationInfo.Default.Editors[CustomEditName]?.EditorType != typeof(SelectorLookupEdit))
			{
				EditorRegistrationInfo.Default.Editors.Add(new EditorClassInfo(CustomEditName, typeof(SelectorLookupEdit), typeof(SelectorRepositoryItemLookupEdit), typeof(DevExpress.XtraEditors.ViewInfo.LookUpEditViewInfo), new DevExpress.XtraEditors.Drawing.ButtonEditPainter(), true, EditImageIndexes.LookUpEdit));
			}
		}

		public override void Assign(RepositoryItem item)
		{
			// The base settings and this class's own settings are copied as one update; finally
			// ensures EndUpdate runs even if base.Assign throws.
			BeginUpdate();
			try
			{
				base.Assign(item);
				var repositoryItem = item as SelectorRepositoryItemLookupEdit;
				if (repositoryItem != null)
				{
					SearchAllColumns = repositoryItem.SearchAllColumns;
					TextEditStyle = repositoryItem.TextEditStyle;
				}
			}
			finally
			{
				EndUpdate();
			}
		}

		protected override void OnSortColumnIndexChanged()
		{
			// A negative index is replaced by the saved one. For example, with 2 saved, setting -1
			// restores 2, while setting 3 saves 3.
			if (SortColumnIndex != this.savedSortColumnIndex)
			{
				if (SortColumnIndex < 0)
				{
					SortColumnIndex = this.savedSortColumnIndex;
				}
				else
				{
					this.savedSortColumnIndex = SortColumnIndex;
				}
			}

			base.OnSortColumnIndexChanged();
		}

		public override void EndInit()
		{
			base.EndInit();
			// Takes the index loaded during initialization as the baseline that later clears fall
			// back to.
			this.savedSortColumnIndex = SortColumnIndex;
		}
	}
}
