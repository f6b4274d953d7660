namespace Jaltalia.Windows.Forms.Dialogs
{
  partial class InputBoxForm
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        components?.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputBoxForm));
      this.mainLayoutControl = new DevExpress.XtraLayout.LayoutControl();
      this.hyperlinkEdit = new DevExpress.XtraEditors.HyperLinkEdit();
      this.monthYearDateEdit = new Jaltalia.Windows.Forms.Controls.MonthYearDateEdit();
      this.memoEdit = new DevExpress.XtraEditors.MemoEdit();
      this.dateEdit = new DevExpress.XtraEditors.DateEdit();
      this.checkEdit = new DevExpress.XtraEditors.CheckEdit();
      this.button3 = new DevExpress.XtraEditors.SimpleButton();
      this.descriptionLabelControl = new DevExpress.XtraEditors.LabelControl();
      this.button1 = new DevExpress.XtraEditors.SimpleButton();
      this.button2 = new DevExpress.XtraEditors.SimpleButton();
      this.textEdit = new DevExpress.XtraEditors.TextEdit();
      this.mainLayoutControlGroup = new DevExpress.XtraLayout.LayoutControlGroup();
      this.button2LayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
      this.button1LayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
      this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
      this.textLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
      this.emptySpaceItemAboveButtons = new DevExpress.XtraLayout.EmptySpaceItem();
      this.descriptionLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
      this.emptySpaceItem3 = new DevExpress.XtraLayout.EmptySpaceItem();
      this.button3LayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
      this.imageLabelItem = new DevExpress.XtraLayout.SimpleLabelItem();
      this.checkLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
      this.dateLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
      this.checkEmptySpaceItem = new DevExpress.XtraLayout.EmptySpaceItem();
      this.dateEmptySpaceItem = new DevExpress.XtraLayout.EmptySpaceItem();
      this.memoLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
      this.monthYearLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
      this.monthYearEmptySpaceItem = new DevExpress.XtraLayout.EmptySpaceItem();
      this.hyperlinkLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
      ((System.ComponentModel.ISupportInitialize)(this.mainLayoutControl)).BeginInit();
      this.mainLayoutControl.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.hyperlinkEdit.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.monthYearDateEdit.Properties.CalendarTimeProperties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.monthYearDateEdit.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.memoEdit.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.dateEdit.Properties.CalendarTimeProperties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.dateEdit.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.checkEdit.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.textEdit.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.mainLayoutControlGroup)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.button2LayoutControlItem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.button1LayoutControlItem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.textLayoutControlItem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItemAboveButtons)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.descriptionLayoutControlItem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.button3LayoutControlItem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.imageLabelItem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.checkLayoutControlItem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.dateLayoutControlItem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.checkEmptySpaceItem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.dateEmptySpaceItem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.memoLayoutControlItem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.monthYearLayoutControlItem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.monthYearEmptySpaceItem)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.hyperlinkLayoutControlItem)).BeginInit();
      this.SuspendLayout();
      // 
      // mainLayoutControl
      // 
      this.mainLayoutControl.AllowCustomization = false;
      this.mainLayoutControl.Appearance.DisabledLayoutItem.ForeColor = System.Drawing.SystemColors.ControlText;
      this.mainLayoutControl.Appearance.DisabledLayoutItem.Options.UseForeColor = true;
      this.mainLayoutControl.Controls.Add(this.hyperlinkEdit);
      this.mainLayoutControl.Controls.Add(this.monthYearDateEdit);
      this.mainLayoutControl.Controls.Add(this.memoEdit);
      this.mainLayoutControl.Controls.Add(this.dateEdit);
      this.mainLayoutControl.Controls.Add(this.checkEdit);
      this.mainLayoutControl.Controls.Add(this.button3);
      this.mainLayoutControl.Controls.Add(this.descriptionLabelControl);
      this.mainLayoutControl.Controls.Add(this.button1);
      this.mainLayoutControl.Controls.Add(this.button2);
      this.mainLayoutControl.Controls.Add(this.textEdit);
      resources.ApplyResources(this.mainLayoutControl, "mainLayoutControl");
      this.mainLayoutControl.Name = "mainLayoutControl";
      this.mainLayoutControl.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(482, 278, 838, 463);
      this.mainLayoutControl.Root = this.mainLayoutControlGroup;
      // 
      // hyperlinkEdit
      // 
      resources.ApplyResources(this.hyperlinkEdit, "hyperlinkEdit");
      this.hyperlinkEdit.Name = "hyperlinkEdit";
      this.hyperlinkEdit.Properties.AllowFocused = false;
      this.hyperlinkEdit.Properties.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
      this.hyperlinkEdit.Properties.Appearance.Options.UseBackColor = true;
      this.hyperlinkEdit.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.hyperlinkEdit.StyleController = this.mainLayoutControl;
      this.hyperlinkEdit.TabStop = false;
      // 
      // monthYearDateEdit
      // 
      resources.ApplyResources(this.monthYearDateEdit, "monthYearDateEdit");
      this.monthYearDateEdit.Name = "monthYearDateEdit";
      this.monthYearDateEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("monthYearDateEdit.Properties.Buttons"))))});
      this.monthYearDateEdit.Properties.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("monthYearDateEdit.Properties.CalendarTimeProperties.Buttons"))))});
      this.monthYearDateEdit.Properties.MaskSettings.Set("MaskManagerType", typeof(DevExpress.Data.Mask.DateTimeMaskManager));
      this.monthYearDateEdit.Properties.MaskSettings.Set("useAdvancingCaret", true);
      this.monthYearDateEdit.Properties.MaskSettings.Set("mask", "y");
      this.monthYearDateEdit.Properties.VistaCalendarInitialViewStyle = DevExpress.XtraEditors.VistaCalendarInitialViewStyle.YearView;
      this.monthYearDateEdit.Properties.VistaCalendarViewStyle = DevExpress.XtraEditors.VistaCalendarViewStyle.YearView;
      this.monthYearDateEdit.StyleController = this.mainLayoutControl;
      // 
      // memoEdit
      // 
      resources.ApplyResources(this.memoEdit, "memoEdit");
      this.memoEdit.Name = "memoEdit";
      this.memoEdit.StyleController = this.mainLayoutControl;
      // 
      // dateEdit
      // 
      resources.ApplyResources(this.dateEdit, "dateEdit");
      this.dateEdit.Name = "dateEdit";
      this.dateEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("dateEdit.Properties.Buttons"))))});
      this.dateEdit.Properties.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("dateEdit.Properties.CalendarTimeProperties.Buttons"))))});
      this.dateEdit.Properties.MaskSettings.Set("MaskManagerType", typeof(DevExpress.Data.Mask.DateTimeMaskManager));
      this.dateEdit.Properties.MaskSettings.Set("useAdvancingCaret", true);
      this.dateEdit.StyleController = this.mainLayoutControl;
      // 
      // checkEdit
      // 
      this.checkEdit.AutoSizeInLayoutControl = true;
      resources.ApplyResources(this.checkEdit, "checkEdit");
      this.checkEdit.Name = "checkEdit";
      this.checkEdit.Properties.Caption = resources.GetString("checkEdit.Properties.Caption");
      this.checkEdit.StyleController = this.mainLayoutControl;
      // 
      // button3
      // 
      resources.ApplyResources(this.button3, "button3");
      this.button3.Name = "button3";
      this.button3.StyleController = this.mainLayoutControl;
      // 
      // descriptionLabelControl
      // 
      this.descriptionLabelControl.Appearance.Options.UseTextOptions = true;
      this.descriptionLabelControl.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.None;
      this.descriptionLabelControl.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
      this.descriptionLabelControl.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
      resources.ApplyResources(this.descriptionLabelControl, "descriptionLabelControl");
      this.descriptionLabelControl.Name = "descriptionLabelControl";
      this.descriptionLabelControl.StyleController = this.mainLayoutControl;
      // 
      // button1
      // 
      resources.ApplyResources(this.button1, "button1");
      this.button1.Name = "button1";
      this.button1.StyleController = this.mainLayoutControl;
      // 
      // button2
      // 
      resources.ApplyResources(this.button2, "button2");
      this.button2.Name = "button2";
      this.button2.StyleController = this.mainLayoutControl;
      // 
      // textEdit
      // 
      resources.ApplyResources(this.textEdit, "textEdit");
      this.textEdit.Name = "textEdit";
      this.textEdit.Properties.Appearance.Options.UseTextOptions = true;
      this.textEdit.Properties.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
      this.textEdit.StyleController = this.mainLayoutControl;
      this.textEdit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textEdit_KeyPress);
      // 
      // mainLayoutControlGroup
      // 
      resources.ApplyResources(this.mainLayoutControlGroup, "mainLayoutControlGroup");
      this.mainLayoutControlGroup.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
      this.mainLayoutControlGroup.GroupBordersVisible = false;
      this.mainLayoutControlGroup.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.button2LayoutControlItem,
            this.button1LayoutControlItem,
            this.emptySpaceItem1,
            this.textLayoutControlItem,
            this.emptySpaceItemAboveButtons,
            this.descriptionLayoutControlItem,
            this.emptySpaceItem3,
            this.button3LayoutControlItem,
            this.imageLabelItem,
            this.checkLayoutControlItem,
            this.dateLayoutControlItem,
            this.checkEmptySpaceItem,
            this.dateEmptySpaceItem,
            this.memoLayoutControlItem,
            this.monthYearLayoutControlItem,
            this.monthYearEmptySpaceItem,
            this.hyperlinkLayoutControlItem});
      this.mainLayoutControlGroup.Name = "mainLayoutControlGroup";
      this.mainLayoutControlGroup.Size = new System.Drawing.Size(377, 238);
      this.mainLayoutControlGroup.TextVisible = false;
      // 
      // button2LayoutControlItem
      // 
      this.button2LayoutControlItem.Control = this.button2;
      resources.ApplyResources(this.button2LayoutControlItem, "button2LayoutControlItem");
      this.button2LayoutControlItem.Location = new System.Drawing.Point(198, 192);
      this.button2LayoutControlItem.MaxSize = new System.Drawing.Size(84, 26);
      this.button2LayoutControlItem.MinSize = new System.Drawing.Size(84, 26);
      this.button2LayoutControlItem.Name = "button2LayoutControlItem";
      this.button2LayoutControlItem.Size = new System.Drawing.Size(84, 26);
      this.button2LayoutControlItem.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
      this.button2LayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
      this.button2LayoutControlItem.TextVisible = false;
      // 
      // button1LayoutControlItem
      // 
      this.button1LayoutControlItem.Control = this.button1;
      resources.ApplyResources(this.button1LayoutControlItem, "button1LayoutControlItem");
      this.button1LayoutControlItem.Location = new System.Drawing.Point(114, 192);
      this.button1LayoutControlItem.MaxSize = new System.Drawing.Size(84, 26);
      this.button1LayoutControlItem.MinSize = new System.Drawing.Size(84, 26);
      this.button1LayoutControlItem.Name = "button1LayoutControlItem";
      this.button1LayoutControlItem.Size = new System.Drawing.Size(84, 26);
      this.button1LayoutControlItem.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
      this.button1LayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
      this.button1LayoutControlItem.TextVisible = false;
      // 
      // emptySpaceItem1
      // 
      this.emptySpaceItem1.AllowHotTrack = false;
      resources.ApplyResources(this.emptySpaceItem1, "emptySpaceItem1");
      this.emptySpaceItem1.Location = new System.Drawing.Point(0, 192);
      this.emptySpaceItem1.MaxSize = new System.Drawing.Size(0, 26);
      this.emptySpaceItem1.MinSize = new System.Drawing.Size(10, 26);
      this.emptySpaceItem1.Name = "emptySpaceItem1";
      this.emptySpaceItem1.Size = new System.Drawing.Size(114, 26);
      this.emptySpaceItem1.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
      this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
      // 
      // textLayoutControlItem
      // 
      this.textLayoutControlItem.AppearanceItemCaption.Options.UseTextOptions = true;
      this.textLayoutControlItem.AppearanceItemCaption.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
      this.textLayoutControlItem.Control = this.textEdit;
      resources.ApplyResources(this.textLayoutControlItem, "textLayoutControlItem");
      this.textLayoutControlItem.Location = new System.Drawing.Point(0, 138);
      this.textLayoutControlItem.Name = "textLayoutControlItem";
      this.textLayoutControlItem.Size = new System.Drawing.Size(357, 24);
      this.textLayoutControlItem.TextSize = new System.Drawing.Size(64, 13);
      // 
      // emptySpaceItemAboveButtons
      // 
      this.emptySpaceItemAboveButtons.AllowHotTrack = false;
      resources.ApplyResources(this.emptySpaceItemAboveButtons, "emptySpaceItemAboveButtons");
      this.emptySpaceItemAboveButtons.Location = new System.Drawing.Point(0, 182);
      this.emptySpaceItemAboveButtons.Name = "emptySpaceItemAboveButtons";
      this.emptySpaceItemAboveButtons.Size = new System.Drawing.Size(357, 10);
      this.emptySpaceItemAboveButtons.TextSize = new System.Drawing.Size(0, 0);
      // 
      // descriptionLayoutControlItem
      // 
      this.descriptionLayoutControlItem.Control = this.descriptionLabelControl;
      resources.ApplyResources(this.descriptionLayoutControlItem, "descriptionLayoutControlItem");
      this.descriptionLayoutControlItem.Location = new System.Drawing.Point(50, 0);
      this.descriptionLayoutControlItem.Name = "descriptionLayoutControlItem";
      this.descriptionLayoutControlItem.Size = new System.Drawing.Size(307, 30);
      this.descriptionLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
      this.descriptionLayoutControlItem.TextVisible = false;
      // 
      // emptySpaceItem3
      // 
      this.emptySpaceItem3.AllowHotTrack = false;
      resources.ApplyResources(this.emptySpaceItem3, "emptySpaceItem3");
      this.emptySpaceItem3.Location = new System.Drawing.Point(0, 52);
      this.emptySpaceItem3.MaxSize = new System.Drawing.Size(0, 14);
      this.emptySpaceItem3.MinSize = new System.Drawing.Size(10, 14);
      this.emptySpaceItem3.Name = "emptySpaceItem3";
      this.emptySpaceItem3.Size = new System.Drawing.Size(357, 14);
      this.emptySpaceItem3.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
      this.emptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
      // 
      // button3LayoutControlItem
      // 
      this.button3LayoutControlItem.Control = this.button3;
      resources.ApplyResources(this.button3LayoutControlItem, "button3LayoutControlItem");
      this.button3LayoutControlItem.Location = new System.Drawing.Point(282, 192);
      this.button3LayoutControlItem.MaxSize = new System.Drawing.Size(0, 26);
      this.button3LayoutControlItem.MinSize = new System.Drawing.Size(53, 26);
      this.button3LayoutControlItem.Name = "button3LayoutControlItem";
      this.button3LayoutControlItem.Size = new System.Drawing.Size(75, 26);
      this.button3LayoutControlItem.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
      this.button3LayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
      this.button3LayoutControlItem.TextVisible = false;
      // 
      // imageLabelItem
      // 
      this.imageLabelItem.AllowHotTrack = false;
      resources.ApplyResources(this.imageLabelItem, "imageLabelItem");
      this.imageLabelItem.Location = new System.Drawing.Point(0, 0);
      this.imageLabelItem.MaxSize = new System.Drawing.Size(50, 0);
      this.imageLabelItem.MinSize = new System.Drawing.Size(50, 36);
      this.imageLabelItem.Name = "imageLabelItem";
      this.imageLabelItem.ShowInCustomizationForm = false;
      this.imageLabelItem.Size = new System.Drawing.Size(50, 52);
      this.imageLabelItem.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
      this.imageLabelItem.TextSize = new System.Drawing.Size(64, 13);
      // 
      // checkLayoutControlItem
      // 
      this.checkLayoutControlItem.Control = this.checkEdit;
      resources.ApplyResources(this.checkLayoutControlItem, "checkLayoutControlItem");
      this.checkLayoutControlItem.Location = new System.Drawing.Point(0, 66);
      this.checkLayoutControlItem.Name = "checkLayoutControlItem";
      this.checkLayoutControlItem.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 2, 2, 2);
      this.checkLayoutControlItem.Size = new System.Drawing.Size(85, 24);
      this.checkLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
      this.checkLayoutControlItem.TextVisible = false;
      // 
      // dateLayoutControlItem
      // 
      this.dateLayoutControlItem.Control = this.dateEdit;
      resources.ApplyResources(this.dateLayoutControlItem, "dateLayoutControlItem");
      this.dateLayoutControlItem.Location = new System.Drawing.Point(0, 90);
      this.dateLayoutControlItem.Name = "dateLayoutControlItem";
      this.dateLayoutControlItem.Size = new System.Drawing.Size(225, 24);
      this.dateLayoutControlItem.TextSize = new System.Drawing.Size(64, 13);
      // 
      // checkEmptySpaceItem
      // 
      this.checkEmptySpaceItem.AllowHotTrack = false;
      resources.ApplyResources(this.checkEmptySpaceItem, "checkEmptySpaceItem");
      this.checkEmptySpaceItem.Location = new System.Drawing.Point(85, 66);
      this.checkEmptySpaceItem.Name = "checkEmptySpaceItem";
      this.checkEmptySpaceItem.Size = new System.Drawing.Size(272, 24);
      this.checkEmptySpaceItem.TextSize = new System.Drawing.Size(0, 0);
      // 
      // dateEmptySpaceItem
      // 
      this.dateEmptySpaceItem.AllowHotTrack = false;
      resources.ApplyResources(this.dateEmptySpaceItem, "dateEmptySpaceItem");
      this.dateEmptySpaceItem.Location = new System.Drawing.Point(225, 90);
      this.dateEmptySpaceItem.Name = "dateEmptySpaceItem";
      this.dateEmptySpaceItem.Size = new System.Drawing.Size(132, 24);
      this.dateEmptySpaceItem.TextSize = new System.Drawing.Size(0, 0);
      // 
      // memoLayoutControlItem
      // 
      this.memoLayoutControlItem.AppearanceItemCaption.Options.UseTextOptions = true;
      this.memoLayoutControlItem.AppearanceItemCaption.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
      this.memoLayoutControlItem.Control = this.memoEdit;
      resources.ApplyResources(this.memoLayoutControlItem, "memoLayoutControlItem");
      this.memoLayoutControlItem.Location = new System.Drawing.Point(0, 162);
      this.memoLayoutControlItem.Name = "memoLayoutControlItem";
      this.memoLayoutControlItem.Size = new System.Drawing.Size(357, 20);
      this.memoLayoutControlItem.TextSize = new System.Drawing.Size(64, 13);
      // 
      // monthYearLayoutControlItem
      // 
      this.monthYearLayoutControlItem.Control = this.monthYearDateEdit;
      resources.ApplyResources(this.monthYearLayoutControlItem, "monthYearLayoutControlItem");
      this.monthYearLayoutControlItem.Location = new System.Drawing.Point(0, 114);
      this.monthYearLayoutControlItem.Name = "monthYearLayoutControlItem";
      this.monthYearLayoutControlItem.Size = new System.Drawing.Size(225, 24);
      this.monthYearLayoutControlItem.TextSize = new System.Drawing.Size(64, 13);
      // 
      // monthYearEmptySpaceItem
      // 
      this.monthYearEmptySpaceItem.AllowHotTrack = false;
      resources.ApplyResources(this.monthYearEmptySpaceItem, "monthYearEmptySpaceItem");
      this.monthYearEmptySpaceItem.Location = new System.Drawing.Point(225, 114);
      this.monthYearEmptySpaceItem.Name = "monthYearEmptySpaceItem";
      this.monthYearEmptySpaceItem.Size = new System.Drawing.Size(132, 24);
      this.monthYearEmptySpaceItem.TextSize = new System.Drawing.Size(0, 0);
      // 
      // hyperlinkLayoutControlItem
      // 
      this.hyperlinkLayoutControlItem.Control = this.hyperlinkEdit;
      this.hyperlinkLayoutControlItem.Location = new System.Drawing.Point(50, 30);
      this.hyperlinkLayoutControlItem.Name = "hyperlinkLayoutControlItem";
      this.hyperlinkLayoutControlItem.Size = new System.Drawing.Size(307, 22);
      this.hyperlinkLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
      this.hyperlinkLayoutControlItem.TextVisible = false;
      this.hyperlinkLayoutControlItem.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
      // 
      // InputBoxForm
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.mainLayoutControl);
      this.IconOptions.ShowIcon = false;
      this.MinimizeBox = false;
      this.Name = "InputBoxForm";
      ((System.ComponentModel.ISupportInitialize)(this.mainLayoutControl)).EndInit();
      this.mainLayoutControl.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.hyperlinkEdit.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.monthYearDateEdit.Properties.CalendarTimeProperties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.monthYearDateEdit.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.memoEdit.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.dateEdit.Properties.CalendarTimeProperties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.dateEdit.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.checkEdit.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.textEdit.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.mainLayoutControlGroup)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.button2LayoutControlItem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.button1LayoutControlItem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.textLayoutControlItem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItemAboveButtons)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.descriptionLayoutControlItem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.button3LayoutControlItem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.imageLabelItem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.checkLayoutControlItem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.dateLayoutControlItem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.checkEmptySpaceItem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.dateEmptySpaceItem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.memoLayoutControlItem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.monthYearLayoutControlItem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.monthYearEmptySpaceItem)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.hyperlinkLayoutControlItem)).EndInit();
      this.ResumeLayout(false);
    }

    #endregion

    private DevExpress.XtraLayout.LayoutControl mainLayoutControl;
    private DevExpress.XtraEditors.SimpleButton button1;
    private DevExpress.XtraEditors.SimpleButton button2;
    private DevExpress.XtraLayout.LayoutControlGroup mainLayoutControlGroup;
    private DevExpress.XtraLayout.LayoutControlItem button2LayoutControlItem;
    private DevExpress.XtraLayout.LayoutControlItem button1LayoutControlItem;
    private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
    private DevExpress.XtraLayout.LayoutControlItem textLayoutControlItem;
    private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItemAboveButtons;
    private DevExpress.XtraEditors.LabelControl descriptionLabelControl;
    private DevExpress.XtraLayout.LayoutControlItem descriptionLayoutControlItem;
    private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem3;
    private DevExpress.XtraEditors.SimpleButton button3;
    private DevExpress.XtraLayout.LayoutControlItem button3LayoutControlItem;
    private DevExpress.XtraLayout.SimpleLabelItem imageLabelItem;
    private DevExpress.XtraEditors.DateEdit dateEdit;
    private DevExpress.XtraEditors.CheckEdit checkEdit;
    private DevExpress.XtraLayout.LayoutControlItem checkLayoutControlItem;
    private DevExpress.XtraLayout.LayoutControlItem dateLayoutControlItem;
    private DevExpress.XtraLayout.EmptySpaceItem checkEmptySpaceItem;
    private DevExpress.XtraLayout.EmptySpaceItem dateEmptySpaceItem;
    private DevExpress.XtraEditors.MemoEdit memoEdit;
    private DevExpress.XtraEditors.TextEdit textEdit;
    private DevExpress.XtraLayout.LayoutControlItem memoLayoutControlItem;
    private Jaltalia.Windows.Forms.Controls.MonthYearDateEdit monthYearDateEdit;
    private DevExpress.XtraLayout.LayoutControlItem monthYearLayoutControlItem;
    private DevExpress.XtraLayout.EmptySpaceItem monthYearEmptySpaceItem;
    private DevExpress.XtraEditors.HyperLinkEdit hyperlinkEdit;
    private DevExpress.XtraLayout.LayoutControlItem hyperlinkLayoutControlItem;
  }
}
