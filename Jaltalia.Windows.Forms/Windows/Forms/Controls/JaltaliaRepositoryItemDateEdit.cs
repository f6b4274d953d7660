namespace Jaltalia.Windows.Forms.Controls
{
	using System.ComponentModel;
	using DevExpress.Utils;
	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Registrator;
	using DevExpress.XtraEditors.Repository;

	/// <summary>
	/// Repository item of the <see cref="MonthYearDateEdit"/>: a date edit that shows and takes month and year only.
	/// </summary>
	public class JaltaliaRepositoryItemDateEdit : RepositoryItemDateEdit
	{
		public const string CustomEditName = "MonthYearDateEdit";

		static JaltaliaRepositoryItemDateEdit()
		{
			RegisterCustomEdit();
		}

		public JaltaliaRepositoryItemDateEdit()
		{
			string mask = FormMessages.MonthYearDateEdit_EditMask;
			MaskSettings.Set("mask", mask);
			DisplayFormat.FormatType = FormatType.DateTime;
			DisplayFormat.FormatString = mask;
			EditFormat.FormatType = FormatType.DateTime;
			EditFormat.FormatString = mask;
			VistaCalendarInitialViewStyle = VistaCalendarInitialViewStyle.YearView;
			VistaCalendarViewStyle = VistaCalendarViewStyle.YearView;
		}

		[Browsable(false)]
		public override string EditorTypeName => CustomEditName;

		public static void RegisterCustomEdit()
		{
			// Adds the entry only when it is absent or points to another editor type.
			if (EditorRegistrationInfo.Default.Editors[CustomEditName]?.EditorType != typeof(MonthYearDateEdit))
			{
				EditorRegistrationInfo.Default.Editors.Add(new EditorClassInfo(CustomEditName, typeof(MonthYearDateEdit), typeof(JaltaliaRepositoryItemDateEdit), null, new DevExpress.XtraEditors.Drawing.ButtonEditPainter(), true, EditImageIndexes.DateEdit));
			}
		}
	}
}
