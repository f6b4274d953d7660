namespace Jaltalia.Windows.Forms.ComponentModel
{
	using System;
	using System.Globalization;
	using System.Windows.Forms;
	using Security;
	using DevExpress.Utils;
	using DevExpress.XtraBars;
	using DevExpress.XtraEditors;
	using DevExpress.XtraGrid.Columns;
	using DevExpress.XtraTreeList.Columns;

	/// <summary>
	/// Provides formatting from principal names to user names.
	/// </summary>
    public sealed class UserFormatProvider : IFormatProvider, ICustomFormatter
    {
		/// <summary>
		/// Returns the current instance if <paramref name="formatType"/> is asking for <see cref="ICustomFormatter"/> implementers.
		/// </summary>
		public object GetFormat(Type formatType)
		{
			// Only ICustomFormatter requests return this instance; any other type gets null.
			return (formatType == typeof(ICustomFormatter)) ? this : (object)null;
		}

		/// <summary>
		/// Formats the specified value.
		/// </summary>
		public string Format(string format, object arg, IFormatProvider formatProvider)
		{
			// The format string and provider are ignored; non-string values are passed as null,
			// and a null result becomes an empty string.
			return UserInformation.GetUserNameFromPrincipalName(arg as string) ?? string.Empty;
		}

		/// <summary>
		/// Binds the specified <see cref="TextEdit" /> displayed text to this instance.
		/// </summary>
		public UserFormatProvider BindToTextEdit(TextEdit editControl)
		{
			if (editControl == null)
			{
				throw new ArgumentNullException("editControl");
			}

			// Only the display format is replaced; the edit format keeps showing the raw principal
			// name.
			editControl.Properties.DisplayFormat.FormatType = FormatType.Custom;
			editControl.Properties.DisplayFormat.Format = this;
			return this;
		}

		/// <summary>
		/// Binds the current instance to tooltip on hover of the given <paramref name="barItem"/>;
		/// if <paramref name="barItem" /> is data bound with its caption, then also to its caption text.
		/// </summary>
		public UserFormatProvider BindToBarItem(BarItem barItem)
		{
			if (barItem == null)
			{
				throw new ArgumentNullException("barItem");
			}

			// A missing Caption binding leaves the item unchanged.
			TryBindToBinding(barItem.DataBindings["Caption"], barItem, item => item.SuperTip, (item, tip) => item.SuperTip = tip);
			return this;
		}

		/// <summary>
		/// Binds the current instance to tooltip on hover of the given <paramref name="labelControl"/>;
		/// if <paramref name="labelControl" /> is data bound, then also to its text.
		/// </summary>
		public UserFormatProvider BindToLabel(LabelControl labelControl)
		{
			if (labelControl == null)
			{
				throw new ArgumentNullException("labelControl");
			}

			TryBindToBinding(labelControl.DataBindings["Text"], labelControl, item => item.SuperTip, (item, tip) => item.SuperTip = tip);
			return this;
		}

		/// <summary>
		/// Binds the specified <see cref="DevExpress.XtraGrid.Columns.GridColumn"/> display and editor formats to this instance.
		/// </summary>
		public UserFormatProvider BindToColumn(GridColumn column)
		{
			if (column == null)
			{
				throw new ArgumentNullException("column");
			}

			BindToFormatInfo(column.DisplayFormat);
			if (column.ColumnEdit == null)
			{
				// Columns without their own editor receive a clone of the effective editor,
				// registered with the grid, so rebinding its formats does not change a shared
				// repository item.
				column.ColumnEdit = (DevExpress.XtraEditors.Repository.RepositoryItem)column.RealColumnEdit.Clone();
				column.View.GridControl.RepositoryItems.Add(column.ColumnEdit);
			}

			BindToFormatInfo(column.ColumnEdit.DisplayFormat);
			BindToFormatInfo(column.ColumnEdit.EditFormat);
			return this;
		}

		/// <summary>
		/// Binds the specified <see cref="DevExpress.XtraTreeList.Columns.TreeListColumn"/> display and editor formats to this instance.
		/// </summary>
		public UserFormatProvider BindToColumn(TreeListColumn column)
		{
			if (column == null)
			{
				throw new ArgumentNullException("column");
			}

			BindToFormatInfo(column.Format);
			// Tree list columns without an editor get only the column format bound; no editor is
			// created.
			if (column.ColumnEdit != null)
			{
				BindToFormatInfo(column.ColumnEdit.DisplayFormat);
				BindToFormatInfo(column.ColumnEdit.EditFormat);
			}
			return this;
		}

		private void BindToFormatInfo(FormatInfo formatInfo)
		{
			// The format string is cleared because this formatter ignores it.
			formatInfo.FormatString = null;
			formatInfo.Format = this;
			formatInfo.FormatType = FormatType.Custom;
		}

		private void TryBindToBinding<TControl>(Binding binding, TControl control, Func<TControl, SuperToolTip> getTip, Action<TControl, SuperToolTip> setTip)
		{
			if (binding != null)
			{
				// The handler stays attached for the life of the binding; each call adds another
				// handler.
				binding.Format += (sender, args) => BindingFormat(args, control, getTip);
				if (getTip(control) == null)
				{
					setTip(control, new SuperToolTip());
				}
				// Rereads the value so the current text is formatted and the tooltip filled
				// immediately.
				binding.ReadValue();
			}
		}

		private void BindingFormat<TControl>(ConvertEventArgs e, TControl control, Func<TControl, SuperToolTip> getTip)
		{
			// The tooltip receives the raw principal name before the value is replaced by the user
			// name.
			getTip(control).SetBody(Convert.ToString(e.Value, CultureInfo.CurrentCulture));
			e.Value = Format(null, e.Value, null);
		}
	}
}
