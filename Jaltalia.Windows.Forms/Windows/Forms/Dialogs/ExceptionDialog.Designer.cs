#pragma warning disable CS1591
namespace Jaltalia.Windows.Forms.Dialogs
{
    partial class ExceptionDialog
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExceptionDialog));
            this.mainLayoutControl = new DevExpress.XtraLayout.LayoutControl();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            this.detailsMemoEdit = new DevExpress.XtraEditors.MemoEdit();
            this.iconPictureBox = new System.Windows.Forms.PictureBox();
            this.sendButton = new DevExpress.XtraEditors.SimpleButton();
            this.errorLabel = new System.Windows.Forms.Label();
            this.closeButton = new DevExpress.XtraEditors.SimpleButton();
            this.detailsButton = new DevExpress.XtraEditors.SimpleButton();
            this.mainLayoutControlGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            this.errorTextLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem3 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.iconLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.okLayoutControlGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            this.okLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem4 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem6 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.detailsLayoutControlGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            this.closeLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.sendLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.detailsLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.detailsTextLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem5 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem7 = new DevExpress.XtraLayout.EmptySpaceItem();
            ((System.ComponentModel.ISupportInitialize)(this.mainLayoutControl)).BeginInit();
            this.mainLayoutControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.detailsMemoEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mainLayoutControlGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorTextLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.okLayoutControlGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.okLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.detailsLayoutControlGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.closeLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sendLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.detailsLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.detailsTextLayoutControlItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem7)).BeginInit();
            this.SuspendLayout();
            // 
            // mainLayoutControl
            // 
            this.mainLayoutControl.AllowCustomization = false;
            this.mainLayoutControl.Appearance.DisabledLayoutItem.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mainLayoutControl.Appearance.DisabledLayoutItem.Options.UseForeColor = true;
            this.mainLayoutControl.Controls.Add(this.okButton);
            this.mainLayoutControl.Controls.Add(this.detailsMemoEdit);
            this.mainLayoutControl.Controls.Add(this.iconPictureBox);
            this.mainLayoutControl.Controls.Add(this.sendButton);
            this.mainLayoutControl.Controls.Add(this.errorLabel);
            this.mainLayoutControl.Controls.Add(this.closeButton);
            this.mainLayoutControl.Controls.Add(this.detailsButton);
            resources.ApplyResources(this.mainLayoutControl, "mainLayoutControl");
            this.mainLayoutControl.Name = "mainLayoutControl";
            this.mainLayoutControl.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(496, 272, 450, 350);
            this.mainLayoutControl.OptionsFocus.EnableAutoTabOrder = false;
            this.mainLayoutControl.OptionsFocus.MoveFocusDirection = DevExpress.XtraLayout.MoveFocusDirection.DownThenAcross;
            this.mainLayoutControl.Root = this.mainLayoutControlGroup;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.Ignore;
            this.okButton.Name = "okButton";
            this.okButton.StyleController = this.mainLayoutControl;
            // 
            // detailsMemoEdit
            // 
            resources.ApplyResources(this.detailsMemoEdit, "detailsMemoEdit");
            this.detailsMemoEdit.Name = "detailsMemoEdit";
            this.detailsMemoEdit.Properties.ReadOnly = true;
            this.detailsMemoEdit.StyleController = this.mainLayoutControl;
            // 
            // iconPictureBox
            // 
            resources.ApplyResources(this.iconPictureBox, "iconPictureBox");
            this.iconPictureBox.Name = "iconPictureBox";
            this.iconPictureBox.TabStop = false;
            // 
            // sendButton
            // 
            this.sendButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.sendButton, "sendButton");
            this.sendButton.Name = "sendButton";
            this.sendButton.StyleController = this.mainLayoutControl;
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // errorLabel
            // 
            resources.ApplyResources(this.errorLabel, "errorLabel");
            this.errorLabel.Name = "errorLabel";
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Ignore;
            this.closeButton.Name = "closeButton";
            this.closeButton.StyleController = this.mainLayoutControl;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // detailsButton
            // 
            resources.ApplyResources(this.detailsButton, "detailsButton");
            this.detailsButton.Name = "detailsButton";
            this.detailsButton.StyleController = this.mainLayoutControl;
            this.detailsButton.Click += new System.EventHandler(this.detailsButton_Click);
            // 
            // mainLayoutControlGroup
            // 
            resources.ApplyResources(this.mainLayoutControlGroup, "mainLayoutControlGroup");
            this.mainLayoutControlGroup.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.mainLayoutControlGroup.GroupBordersVisible = false;
            this.mainLayoutControlGroup.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.errorTextLayoutControlItem,
            this.emptySpaceItem3,
            this.iconLayoutControlItem,
            this.okLayoutControlGroup,
            this.detailsLayoutControlGroup,
            this.emptySpaceItem5,
            this.emptySpaceItem7});
            this.mainLayoutControlGroup.Name = "mainLayoutControlGroup";
            this.mainLayoutControlGroup.Size = new System.Drawing.Size(445, 429);
            this.mainLayoutControlGroup.TextVisible = false;
            // 
            // errorTextLayoutControlItem
            // 
            this.errorTextLayoutControlItem.Control = this.errorLabel;
            resources.ApplyResources(this.errorTextLayoutControlItem, "errorTextLayoutControlItem");
            this.errorTextLayoutControlItem.Location = new System.Drawing.Point(46, 0);
            this.errorTextLayoutControlItem.Name = "errorTextLayoutControlItem";
            this.errorTextLayoutControlItem.Size = new System.Drawing.Size(379, 37);
            this.errorTextLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.errorTextLayoutControlItem.TextVisible = false;
            // 
            // emptySpaceItem3
            // 
            this.emptySpaceItem3.AllowHotTrack = false;
            resources.ApplyResources(this.emptySpaceItem3, "emptySpaceItem3");
            this.emptySpaceItem3.Location = new System.Drawing.Point(36, 0);
            this.emptySpaceItem3.MaxSize = new System.Drawing.Size(10, 0);
            this.emptySpaceItem3.MinSize = new System.Drawing.Size(10, 10);
            this.emptySpaceItem3.Name = "emptySpaceItem3";
            this.emptySpaceItem3.Size = new System.Drawing.Size(10, 37);
            this.emptySpaceItem3.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
            // 
            // iconLayoutControlItem
            // 
            this.iconLayoutControlItem.Control = this.iconPictureBox;
            resources.ApplyResources(this.iconLayoutControlItem, "iconLayoutControlItem");
            this.iconLayoutControlItem.Location = new System.Drawing.Point(0, 0);
            this.iconLayoutControlItem.MaxSize = new System.Drawing.Size(36, 36);
            this.iconLayoutControlItem.MinSize = new System.Drawing.Size(36, 36);
            this.iconLayoutControlItem.Name = "iconLayoutControlItem";
            this.iconLayoutControlItem.Size = new System.Drawing.Size(36, 36);
            this.iconLayoutControlItem.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.iconLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.iconLayoutControlItem.TextVisible = false;
            // 
            // okLayoutControlGroup
            // 
            resources.ApplyResources(this.okLayoutControlGroup, "okLayoutControlGroup");
            this.okLayoutControlGroup.GroupBordersVisible = false;
            this.okLayoutControlGroup.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.okLayoutControlItem,
            this.emptySpaceItem4,
            this.emptySpaceItem6});
            this.okLayoutControlGroup.Location = new System.Drawing.Point(0, 43);
            this.okLayoutControlGroup.Name = "okLayoutControlGroup";
            this.okLayoutControlGroup.Size = new System.Drawing.Size(425, 26);
            // 
            // okLayoutControlItem
            // 
            this.okLayoutControlItem.Control = this.okButton;
            resources.ApplyResources(this.okLayoutControlItem, "okLayoutControlItem");
            this.okLayoutControlItem.Location = new System.Drawing.Point(173, 0);
            this.okLayoutControlItem.MaxSize = new System.Drawing.Size(79, 26);
            this.okLayoutControlItem.MinSize = new System.Drawing.Size(79, 26);
            this.okLayoutControlItem.Name = "okLayoutControlItem";
            this.okLayoutControlItem.Size = new System.Drawing.Size(79, 26);
            this.okLayoutControlItem.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.okLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.okLayoutControlItem.TextVisible = false;
            // 
            // emptySpaceItem4
            // 
            this.emptySpaceItem4.AllowHotTrack = false;
            resources.ApplyResources(this.emptySpaceItem4, "emptySpaceItem4");
            this.emptySpaceItem4.Location = new System.Drawing.Point(0, 0);
            this.emptySpaceItem4.Name = "emptySpaceItem4";
            this.emptySpaceItem4.Size = new System.Drawing.Size(173, 26);
            this.emptySpaceItem4.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem6
            // 
            this.emptySpaceItem6.AllowHotTrack = false;
            resources.ApplyResources(this.emptySpaceItem6, "emptySpaceItem6");
            this.emptySpaceItem6.Location = new System.Drawing.Point(252, 0);
            this.emptySpaceItem6.Name = "emptySpaceItem6";
            this.emptySpaceItem6.Size = new System.Drawing.Size(173, 26);
            this.emptySpaceItem6.TextSize = new System.Drawing.Size(0, 0);
            // 
            // detailsLayoutControlGroup
            // 
            resources.ApplyResources(this.detailsLayoutControlGroup, "detailsLayoutControlGroup");
            this.detailsLayoutControlGroup.GroupBordersVisible = false;
            this.detailsLayoutControlGroup.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.closeLayoutControlItem,
            this.emptySpaceItem1,
            this.sendLayoutControlItem,
            this.emptySpaceItem2,
            this.detailsLayoutControlItem,
            this.detailsTextLayoutControlItem});
            this.detailsLayoutControlGroup.Location = new System.Drawing.Point(0, 69);
            this.detailsLayoutControlGroup.Name = "detailsLayoutControlGroup";
            this.detailsLayoutControlGroup.Size = new System.Drawing.Size(425, 340);
            // 
            // closeLayoutControlItem
            // 
            this.closeLayoutControlItem.Control = this.closeButton;
            resources.ApplyResources(this.closeLayoutControlItem, "closeLayoutControlItem");
            this.closeLayoutControlItem.Location = new System.Drawing.Point(321, 0);
            this.closeLayoutControlItem.MaxSize = new System.Drawing.Size(104, 26);
            this.closeLayoutControlItem.MinSize = new System.Drawing.Size(104, 26);
            this.closeLayoutControlItem.Name = "closeLayoutControlItem";
            this.closeLayoutControlItem.Size = new System.Drawing.Size(104, 26);
            this.closeLayoutControlItem.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.closeLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.closeLayoutControlItem.TextVisible = false;
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.AllowHotTrack = false;
            resources.ApplyResources(this.emptySpaceItem1, "emptySpaceItem1");
            this.emptySpaceItem1.Location = new System.Drawing.Point(214, 0);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(107, 26);
            this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // sendLayoutControlItem
            // 
            this.sendLayoutControlItem.Control = this.sendButton;
            resources.ApplyResources(this.sendLayoutControlItem, "sendLayoutControlItem");
            this.sendLayoutControlItem.Location = new System.Drawing.Point(110, 0);
            this.sendLayoutControlItem.MaxSize = new System.Drawing.Size(104, 26);
            this.sendLayoutControlItem.MinSize = new System.Drawing.Size(104, 26);
            this.sendLayoutControlItem.Name = "sendLayoutControlItem";
            this.sendLayoutControlItem.Size = new System.Drawing.Size(104, 26);
            this.sendLayoutControlItem.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.sendLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.sendLayoutControlItem.TextVisible = false;
            // 
            // emptySpaceItem2
            // 
            this.emptySpaceItem2.AllowHotTrack = false;
            resources.ApplyResources(this.emptySpaceItem2, "emptySpaceItem2");
            this.emptySpaceItem2.Location = new System.Drawing.Point(104, 0);
            this.emptySpaceItem2.MaxSize = new System.Drawing.Size(6, 0);
            this.emptySpaceItem2.MinSize = new System.Drawing.Size(6, 10);
            this.emptySpaceItem2.Name = "emptySpaceItem2";
            this.emptySpaceItem2.Size = new System.Drawing.Size(6, 26);
            this.emptySpaceItem2.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
            // 
            // detailsLayoutControlItem
            // 
            this.detailsLayoutControlItem.Control = this.detailsButton;
            resources.ApplyResources(this.detailsLayoutControlItem, "detailsLayoutControlItem");
            this.detailsLayoutControlItem.Location = new System.Drawing.Point(0, 0);
            this.detailsLayoutControlItem.MaxSize = new System.Drawing.Size(104, 26);
            this.detailsLayoutControlItem.MinSize = new System.Drawing.Size(104, 26);
            this.detailsLayoutControlItem.Name = "detailsLayoutControlItem";
            this.detailsLayoutControlItem.Size = new System.Drawing.Size(104, 26);
            this.detailsLayoutControlItem.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.detailsLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.detailsLayoutControlItem.TextVisible = false;
            // 
            // detailsTextLayoutControlItem
            // 
            this.detailsTextLayoutControlItem.Control = this.detailsMemoEdit;
            resources.ApplyResources(this.detailsTextLayoutControlItem, "detailsTextLayoutControlItem");
            this.detailsTextLayoutControlItem.Location = new System.Drawing.Point(0, 26);
            this.detailsTextLayoutControlItem.Name = "detailsTextLayoutControlItem";
            this.detailsTextLayoutControlItem.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 12, 2);
            this.detailsTextLayoutControlItem.Size = new System.Drawing.Size(425, 314);
            this.detailsTextLayoutControlItem.TextSize = new System.Drawing.Size(0, 0);
            this.detailsTextLayoutControlItem.TextVisible = false;
            // 
            // emptySpaceItem5
            // 
            this.emptySpaceItem5.AllowHotTrack = false;
            resources.ApplyResources(this.emptySpaceItem5, "emptySpaceItem5");
            this.emptySpaceItem5.Location = new System.Drawing.Point(0, 37);
            this.emptySpaceItem5.MaxSize = new System.Drawing.Size(0, 6);
            this.emptySpaceItem5.MinSize = new System.Drawing.Size(1, 6);
            this.emptySpaceItem5.Name = "emptySpaceItem5";
            this.emptySpaceItem5.Size = new System.Drawing.Size(425, 6);
            this.emptySpaceItem5.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItem5.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem7
            // 
            this.emptySpaceItem7.AllowHotTrack = false;
            resources.ApplyResources(this.emptySpaceItem7, "emptySpaceItem7");
            this.emptySpaceItem7.Location = new System.Drawing.Point(0, 36);
            this.emptySpaceItem7.MinSize = new System.Drawing.Size(1, 1);
            this.emptySpaceItem7.Name = "emptySpaceItem7";
            this.emptySpaceItem7.Size = new System.Drawing.Size(36, 1);
            this.emptySpaceItem7.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItem7.TextSize = new System.Drawing.Size(0, 0);
            // 
            // ExceptionDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mainLayoutControl);
            this.IconOptions.ShowIcon = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExceptionDialog";
            this.Shown += new System.EventHandler(this.ExceptionDialog_Shown);
            this.ResizeEnd += new System.EventHandler(this.ExceptionDialog_ResizeEnd);
            ((System.ComponentModel.ISupportInitialize)(this.mainLayoutControl)).EndInit();
            this.mainLayoutControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.detailsMemoEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mainLayoutControlGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorTextLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iconLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.okLayoutControlGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.okLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.detailsLayoutControlGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.closeLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sendLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.detailsLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.detailsTextLayoutControlItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem7)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraLayout.LayoutControl mainLayoutControl;
        private DevExpress.XtraEditors.SimpleButton sendButton;
        private System.Windows.Forms.Label errorLabel;
        private DevExpress.XtraEditors.SimpleButton closeButton;
        private DevExpress.XtraEditors.SimpleButton detailsButton;
        private DevExpress.XtraLayout.LayoutControlGroup mainLayoutControlGroup;
        private DevExpress.XtraLayout.LayoutControlItem closeLayoutControlItem;
        private DevExpress.XtraLayout.LayoutControlItem errorTextLayoutControlItem;
        private DevExpress.XtraLayout.LayoutControlItem detailsLayoutControlItem;
        private DevExpress.XtraLayout.LayoutControlItem sendLayoutControlItem;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem2;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem3;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem5;
        private System.Windows.Forms.PictureBox iconPictureBox;
        private DevExpress.XtraLayout.LayoutControlItem iconLayoutControlItem;
        private DevExpress.XtraEditors.MemoEdit detailsMemoEdit;
        private DevExpress.XtraLayout.LayoutControlItem detailsTextLayoutControlItem;
        private DevExpress.XtraEditors.SimpleButton okButton;
        private DevExpress.XtraLayout.LayoutControlItem okLayoutControlItem;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem4;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem6;
        private DevExpress.XtraLayout.LayoutControlGroup okLayoutControlGroup;
        private DevExpress.XtraLayout.LayoutControlGroup detailsLayoutControlGroup;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem7;
    }
}
#pragma warning restore CS1591
