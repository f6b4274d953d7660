namespace Jaltalia.Windows.Forms.Controls
{
	using System;
	using System.ComponentModel;
	using DevExpress.XtraEditors;

	/// <summary>
	/// A <see cref="DateEdit"/> for month and year (mask <see cref="FormMessages.MonthYearDateEdit_EditMask"/>); its value is always
	/// the first day of the month.
	/// </summary>
	[ToolboxItem(true)]
	public class MonthYearDateEdit : DateEdit
	{
		static MonthYearDateEdit()
		{
			JaltaliaRepositoryItemDateEdit.RegisterCustomEdit();
		}

		public MonthYearDateEdit()
		{
			EditValueChanging += (sender, e) =>
			{
				if (e.NewValue is DateTime date && date.Day != 1)
				{
					e.NewValue = new DateTime(date.Year, date.Month, 1, 0, 0, 0, date.Kind);
				}
			};
		}

		[Browsable(false)]
		public override string EditorTypeName => JaltaliaRepositoryItemDateEdit.CustomEditName;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public new JaltaliaRepositoryItemDateEdit Properties => (JaltaliaRepositoryItemDateEdit)base.Properties;
	}
}
