// Stands in for DevExpress WinForms (XtraEditors): small working editors on plain WinForms controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using DevExpress.Data.Filtering;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.ListControls;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Registrator;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public enum PopupCloseMode { Normal, Cancel, Immediate, CloseUpKey, ButtonClick }
    public enum ImageLocation { Default, TopCenter, TopLeft, TopRight, MiddleCenter, MiddleLeft, MiddleRight, BottomCenter, BottomLeft, BottomRight }
    public enum VistaCalendarViewStyle { Default, MonthView, YearView, YearsGroupView, CenturyView }
    public enum VistaCalendarInitialViewStyle { Default, MonthView, YearView, YearsGroupView, CenturyView }
    public static class CategoryName { public const string Properties = "Properties"; }

    /// <summary>Base of the editors and styled controls: tooltips, look and feel, style controller.</summary>
    public class BaseControl : Control
    {
        /// <summary>
        /// A SuperToolTip is shown through ToText as plain text in an ordinary WinForms tooltip
        /// here. DevExpress shows it as a formatted super tooltip with title, items and images.
        /// </summary>
        static readonly ToolTip toolTips = new ToolTip();
        string toolTip;
        SuperToolTip superTip;
        public BaseControl() { SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true); }
        public bool AutoSizeInLayoutControl { get; set; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
        public bool ShowToolTips { get; set; } = true;
        /// <summary>
        /// StyleController is only stored in this stub. In DevExpress an assigned style controller
        /// supplies the control's appearance, borders and look and feel.
        /// </summary>
        public object StyleController { get; set; }
        public string ToolTip { get => toolTip; set { toolTip = value; UpdateToolTip(); } }
        public SuperToolTip SuperTip { get => superTip; set { superTip = value; UpdateToolTip(); } }
        internal void UpdateToolTip()
        {
            var text = ShowToolTips ? (superTip?.ToText() ?? toolTip) : null;
            toolTips.SetToolTip(this, text);
            foreach (Control child in Controls) toolTips.SetToolTip(child, text);
        }
    }

    public class BaseStyleControl : BaseControl
    {
        public BaseStyleControl() => Appearance.Changed += (s, e) => { Appearance.ApplyTo(this); Invalidate(); };
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public class BaseButton : BaseStyleControl, IButtonControl
    {
        PushButtonState state = PushButtonState.Normal;
        public BaseButton() { SetStyle(ControlStyles.Selectable | ControlStyles.StandardClick | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true); Size = new Size(75, 23); }
        public DialogResult DialogResult { get; set; }
        public void NotifyDefault(bool value) { }
        public void PerformClick() { if (CanSelect || Enabled) OnClick(EventArgs.Empty); }
        void FireClick() => OnClick(EventArgs.Empty);
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            var form = FindForm();
            if (form != null && DialogResult != DialogResult.None) form.DialogResult = DialogResult;
        }
        protected override void OnKeyUp(KeyEventArgs e) { base.OnKeyUp(e); if (e.KeyCode == Keys.Space) PerformClick(); }
        protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); SetState(PushButtonState.Pressed); }
        protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); SetState(PushButtonState.Hot); }
        protected override void OnMouseEnter(EventArgs e) { base.OnMouseEnter(e); SetState(PushButtonState.Hot); }
        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); SetState(PushButtonState.Normal); }
        protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); Invalidate(); }
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }
        void SetState(PushButtonState value) { state = value; Invalidate(); }
        internal virtual bool IsDown => state == PushButtonState.Pressed;
        internal virtual Image DisplayImage => null;
        protected override void OnPaint(PaintEventArgs e)
        {
            var s = !Enabled ? PushButtonState.Disabled : IsDown ? PushButtonState.Pressed : state;
            var image = DisplayImage;
            var textBounds = ClientRectangle;
            ButtonRenderer.DrawButton(e.Graphics, ClientRectangle, Focused, s);
            if (image != null)
            {
                // The image sits where ImageOptions.Location says (left middle by default); the text takes the space beside it.
                var place = ((this as SimpleButton)?.ImageOptions.Location ?? ImageLocation.Default).ToString();
                var b = new Rectangle(place.EndsWith("Center") ? (Width - image.Width) / 2 : place.EndsWith("Right") ? Width - image.Width - 4 : 4,
                    place.StartsWith("Top") ? 4 : place.StartsWith("Bottom") ? Height - image.Height - 4 : (Height - image.Height) / 2, image.Width, image.Height);
                e.Graphics.DrawImage(image, b);
                textBounds = place.StartsWith("Top") ? Rectangle.FromLTRB(0, b.Bottom, Width, Height) : place.StartsWith("Bottom") ? Rectangle.FromLTRB(0, 0, Width, b.Top)
                    : place.EndsWith("Right") ? Rectangle.FromLTRB(0, 0, b.Left, Height) : place.EndsWith("Center") ? textBounds : Rectangle.FromLTRB(b.Right, 0, Width, Height);
            }
            var t = Appearance.TextOptions;
            TextRenderer.DrawText(e.Graphics, Text, Font, textBounds, Enabled ? ForeColor : SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis
                | (t.WordWrap == WordWrap.NoWrap ? TextFormatFlags.SingleLine : TextFormatFlags.WordBreak)
                | (t.VAlignment == VertAlignment.Top ? TextFormatFlags.Top : t.VAlignment == VertAlignment.Bottom ? TextFormatFlags.Bottom : TextFormatFlags.VerticalCenter));
        }
    }

    public class SimpleButtonImageOptions
    {
        internal event EventHandler Changed;
        Image image;
        public Image Image { get => image; set { image = value; Changed?.Invoke(this, EventArgs.Empty); } }
        /// <summary>
        /// ImageToTextAlignment and ImageToTextIndent are only stored here, and painting places the
        /// image by Location alone. DevExpress uses them to place the image beside the text at the
        /// given indent.
        /// </summary>
        public ImageAlignToText ImageToTextAlignment { get; set; }
        public int ImageToTextIndent { get; set; } = -1;
        public ImageLocation Location { get; set; }
    }

    public class SimpleButton : BaseButton
    {
        public SimpleButton() => ImageOptions.Changed += (s, e) => Invalidate();
        public SimpleButtonImageOptions ImageOptions { get; } = new SimpleButtonImageOptions();
        public Image Image { get => ImageOptions.Image; set => ImageOptions.Image = value; }
        internal override Image DisplayImage => ImageOptions.Image;
        public virtual Size CalcBestSize()
        {
            var size = TextRenderer.MeasureText(Text ?? string.Empty, Font);
            var image = ImageOptions.Image;
            return new Size(size.Width + 16 + (image?.Width + 4 ?? 0), Math.Max(size.Height, image?.Height ?? 0) + 10);
        }
    }

    public class CheckButton : SimpleButton
    {
        bool isChecked;
        public bool Checked { get => isChecked; set { if (isChecked == value) return; isChecked = value; Invalidate(); CheckedChanged?.Invoke(this, EventArgs.Empty); } }
        public event EventHandler CheckedChanged;
        public void Toggle() => Checked = !Checked;
        protected override void OnClick(EventArgs e) { Toggle(); base.OnClick(e); }
        internal override bool IsDown => isChecked || base.IsDown;
    }

    public class LabelControl : BaseStyleControl
    {
        public LabelControl() { SetStyle(ControlStyles.Selectable, false); SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint, true); BackColor = Color.Transparent; TabStop = false; }
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }
        protected override void OnPaint(PaintEventArgs e)
        {
            var t = Appearance.TextOptions;
            var flags = (t.WordWrap == WordWrap.NoWrap ? TextFormatFlags.SingleLine : TextFormatFlags.WordBreak)
                | (t.VAlignment == VertAlignment.Center ? TextFormatFlags.VerticalCenter : t.VAlignment == VertAlignment.Bottom ? TextFormatFlags.Bottom : TextFormatFlags.Top)
                | (t.Trimming == Trimming.None ? 0 : TextFormatFlags.EndEllipsis);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText, flags);
        }
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        string caption = string.Empty;
        bool showCaption = true;
        public bool ShowCaption { get => showCaption; set { showCaption = value; base.Text = value ? caption : string.Empty; } }
        public override string Text { get => caption; set { caption = value ?? string.Empty; base.Text = showCaption ? caption : string.Empty; } }
        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout();
    }

    public class FormIconOptions
    {
        readonly Form form;
        internal FormIconOptions(Form form) => this.form = form;
        public bool ShowIcon { get => form.ShowIcon; set => form.ShowIcon = value; }
        public Icon Icon { get => form.Icon; set => form.Icon = value; }
    }

    public class XtraForm : Form
    {
        public XtraForm() => IconOptions = new FormIconOptions(this);
        public FormIconOptions IconOptions { get; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
    }

    /// <summary>Base of every editor: the edited value, its repository item and the change events.</summary>
    public class BaseEdit : BaseControl
    {
        RepositoryItem properties;
        object editValue;
        bool enterMoveNextControl;
        public BaseEdit() { Size = new Size(100, 20); CreateRepositoryItem(); }
        [Browsable(false)] public virtual string EditorTypeName => "BaseEdit";
        public RepositoryItem Properties => properties;
        public virtual bool EnterMoveNextControl { get => enterMoveNextControl; set => enterMoveNextControl = value; }
        public event ChangingEventHandler EditValueChanging;
        public event EventHandler EditValueChanged;
        protected virtual void CreateRepositoryItem()
        {
            var info = EditorRegistrationInfo.Default.Editors[EditorTypeName];
            SetProperties(info != null ? (RepositoryItem)Activator.CreateInstance(info.PropertiesType) : new RepositoryItem());
        }
        internal void SetProperties(RepositoryItem item)
        {
            if (properties != null) properties.PropertiesChanged -= HandlePropertiesChanged;
            properties = item;
            item.OwnerEdit = this;
            item.PropertiesChanged += HandlePropertiesChanged;
            OnPropertiesChanged();
        }
        void HandlePropertiesChanged(object sender, EventArgs e) => OnPropertiesChanged();
        internal virtual void OnPropertiesChanged() { TabStop = properties.AllowFocused; properties.Appearance.ApplyTo(this); UpdateDisplayText(); }

        [Bindable(true)]
        public object EditValue
        {
            get => editValue;
            set
            {
                if (Equals(editValue, value)) return;
                var e = new ChangingEventArgs(editValue, value);
                EditValueChanging?.Invoke(this, e);
                if (e.Cancel) { UpdateDisplayText(); return; }
                editValue = e.NewValue;
                UpdateDisplayText();
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        internal virtual void UpdateDisplayText() { }
        internal virtual string GetDisplayText(object value) => properties.GetDisplayText(value);
        /// <summary>Refreshes the control; a typed text stays.</summary>
        public void LayoutChanged() { PerformLayout(); Invalidate(true); }
        /// <summary>Takes the typed text over into the edit value.</summary>
        protected virtual void ParseEditorValue() { }
        internal void DoParseEditorValue() => ParseEditorValue();
        protected override void OnValidating(CancelEventArgs e) { ParseEditorValue(); base.OnValidating(e); }
        internal void ForwardKeyDown(KeyEventArgs e) => OnKeyDown(e);
        internal void ForwardKeyPress(KeyPressEventArgs e) => OnKeyPress(e);
        internal void ForwardKeyUp(KeyEventArgs e) => OnKeyUp(e);
        internal void ForwardPreviewKeyDown(PreviewKeyDownEventArgs e) => OnPreviewKeyDown(e);
        internal void ForwardMouseDown(MouseEventArgs e) => OnMouseDown(e);
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled && e.KeyData == Keys.Enter && EnterMoveNextControl)
            {
                ParseEditorValue();
                Parent?.SelectNextControl(this, true, true, true, true);
                e.Handled = e.SuppressKeyPress = true;
            }
        }
    }

    /// <summary>The text box inside a text editor.</summary>
    public class TextBoxMaskBox : TextBox
    {
        internal TextBoxMaskBox(TextEdit owner) { OwnerEdit = owner; BorderStyle = BorderStyle.None; }
        public TextEdit OwnerEdit { get; }
        public int MaskBoxSelectionStart { get => SelectionStart; set => SelectionStart = value; }
        public void MaskBoxSelectAll() => SelectAll();
        protected override void OnKeyDown(KeyEventArgs e) { OwnerEdit.ForwardKeyDown(e); if (!e.Handled) base.OnKeyDown(e); }
        protected override void OnKeyPress(KeyPressEventArgs e) { OwnerEdit.ForwardKeyPress(e); if (!e.Handled) base.OnKeyPress(e); }
        protected override void OnKeyUp(KeyEventArgs e) { OwnerEdit.ForwardKeyUp(e); if (!e.Handled) base.OnKeyUp(e); }
        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e) { OwnerEdit.ForwardPreviewKeyDown(e); base.OnPreviewKeyDown(e); }
        protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); OwnerEdit.ForwardMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Right || OwnerEdit.Properties is not RepositoryItemTextEdit item) return;
            // This menu offers only Cut, Copy and Paste. The DevExpress text editor menu also has
            // Undo, Delete and Select All.
            var menu = new DXPopupMenu();
            menu.Items.Add(new DXMenuItem("Cut", (s, a) => Cut()) { Enabled = !ReadOnly && SelectionLength > 0 });
            menu.Items.Add(new DXMenuItem("Copy", (s, a) => Copy()) { Enabled = SelectionLength > 0 });
            menu.Items.Add(new DXMenuItem("Paste", (s, a) => Paste()) { Enabled = !ReadOnly });
            item.RaiseBeforeShowMenu(OwnerEdit, new BeforeShowMenuEventArgs(menu));
            menu.Show(this, e.Location);
        }
    }

    public class TextEdit : BaseEdit
    {
        readonly TextBoxMaskBox maskBox;
        bool updating, parsing;
        public TextEdit()
        {
            maskBox = new TextBoxMaskBox(this) { Dock = DockStyle.Fill };
            maskBox.TextChanged += (s, e) => { if (!updating) OnMaskBoxTextChanged(); };
            Controls.Add(maskBox);
            OnPropertiesChanged();
        }
        public override string EditorTypeName => "TextEdit";
        public new RepositoryItemTextEdit Properties => (RepositoryItemTextEdit)base.Properties;
        public TextBoxMaskBox MaskBox => maskBox;
        public bool IsMaskBoxAvailable => maskBox != null && maskBox.Visible;
        public override string Text { get => maskBox?.Text ?? string.Empty; set { if (maskBox != null) maskBox.Text = value; } }
        public int SelectionStart { get => maskBox.SelectionStart; set => maskBox.SelectionStart = value; }
        public int SelectionLength { get => maskBox.SelectionLength; set => maskBox.SelectionLength = value; }
        public void Select(int start, int length) => maskBox.Select(start, length);
        public void SelectAll() => maskBox.SelectAll();
        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); maskBox.Focus(); }
        internal void SetTextCore(string text) { if (maskBox.Text == text) return; updating = true; try { maskBox.Text = text; } finally { updating = false; } }
        internal override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            if (maskBox == null || base.Properties is not RepositoryItemTextEdit p) return;
            maskBox.ReadOnly = p.ReadOnly || (p is RepositoryItemButtonEdit b && b.TextEditStyle != TextEditStyles.Standard);
            maskBox.MaxLength = p.MaxLength > 0 ? p.MaxLength : 32767;
            maskBox.PasswordChar = p.PasswordChar;
            p.Appearance.ApplyTo(maskBox);
        }
        internal override void UpdateDisplayText() { if (maskBox != null && !parsing) SetTextCore(Focused || maskBox.Focused ? Properties.GetEditText(EditValue) : GetDisplayText(EditValue)); }
        /// <summary>Typed text is parsed into the edit value as it changes.</summary>
        internal virtual void OnMaskBoxTextChanged() => ParseEditorValue();
        protected override void ParseEditorValue()
        {
            if (maskBox == null) return;
            var value = Properties.ParseText(maskBox.Text, EditValue);
            parsing = true;
            try { EditValue = value; } finally { parsing = false; }
        }
        protected override void OnEnter(EventArgs e) { base.OnEnter(e); if (!Properties.ReadOnly) SetTextCore(Properties.GetEditText(EditValue)); }
        protected override void OnLeave(EventArgs e) { ParseEditorValue(); base.OnLeave(e); SetTextCore(GetDisplayText(EditValue)); }
    }

    public class MemoEdit : TextEdit
    {
        public MemoEdit() { MaskBox.Multiline = true; MaskBox.ScrollBars = ScrollBars.Vertical; MaskBox.AcceptsReturn = true; Size = new Size(100, 96); }
        public override string EditorTypeName => "MemoEdit";
        /// <summary>Mono keeps the text box one line high until the editor lays it out again once shown.</summary>
        protected override void OnVisibleChanged(EventArgs e) { base.OnVisibleChanged(e); PerformLayout(); }
    }

    /// <summary>A text editor with buttons at its right side.</summary>
    public class ButtonEdit : TextEdit
    {
        readonly List<Button> buttons = new List<Button>();
        public override string EditorTypeName => "ButtonEdit";
        public new RepositoryItemButtonEdit Properties => (RepositoryItemButtonEdit)base.Properties;
        internal override void OnPropertiesChanged() { base.OnPropertiesChanged(); RefreshButtons(); }
        internal virtual IEnumerable<EditorButton> DisplayButtons => Properties.Buttons;
        void RefreshButtons()
        {
            if (MaskBox == null || base.Properties is not RepositoryItemButtonEdit) return;
            var wanted = DisplayButtons.Where(b => b.Visible).ToList();
            if (buttons.Count == wanted.Count && buttons.Select(b => b.Tag).SequenceEqual(wanted)) return;
            foreach (var b in buttons) { Controls.Remove(b); b.Dispose(); }
            buttons.Clear();
            foreach (var editorButton in wanted)
            {
                var b = new Button { Tag = editorButton, Dock = DockStyle.Right, Width = 18, TabStop = false, FlatStyle = FlatStyle.Flat, Text = editorButton.Caption ?? GlyphText(editorButton.Kind) };
                b.FlatAppearance.BorderSize = 0;
                b.Click += (s, e) => OnEditorButtonClick((EditorButton)((Control)s).Tag);
                buttons.Add(b);
                Controls.Add(b);
            }
            MaskBox.BringToFront();
        }
        static string GlyphText(ButtonPredefines kind) => kind switch
        {
            ButtonPredefines.Combo or ButtonPredefines.DropDown or ButtonPredefines.Down => "▾",
            ButtonPredefines.Ellipsis => "…",
            ButtonPredefines.Delete or ButtonPredefines.Clear or ButtonPredefines.Close => "×",
            ButtonPredefines.Plus => "+",
            ButtonPredefines.Minus => "-",
            _ => "·",
        };
        internal virtual void OnEditorButtonClick(EditorButton button) { }
    }

    public class HyperLinkEdit : ButtonEdit
    {
        public HyperLinkEdit() { MaskBox.ReadOnly = true; MaskBox.ForeColor = Color.Blue; MaskBox.Font = new Font(MaskBox.Font, FontStyle.Underline); MaskBox.Cursor = Cursors.Hand; MaskBox.Click += (s, e) => OpenLink(); }
        public override string EditorTypeName => "HyperLinkEdit";
        /// <summary>
        /// This stub starts the text as a process at once. DevExpress first raises an OpenLink
        /// event, where a handler can change the link or handle the opening itself.
        /// </summary>
        void OpenLink() { if (!string.IsNullOrEmpty(Text)) System.Diagnostics.Process.Start(Text); }
        internal override void OnPropertiesChanged() { base.OnPropertiesChanged(); if (MaskBox != null) MaskBox.ReadOnly = true; }
    }

    /// <summary>An editor with a drop-down window; closing it raises CloseUp and takes the value.</summary>
    public class PopupBaseEdit : ButtonEdit
    {
        Form popupForm;
        static readonly EditorButton dropDownButton = new EditorButton(ButtonPredefines.Combo);
        public override string EditorTypeName => "PopupBaseEdit";
        public event CloseUpEventHandler CloseUp;
        public bool IsPopupOpen => popupForm != null && popupForm.Visible;
        internal Form PopupFormCore => popupForm;
        internal override IEnumerable<EditorButton> DisplayButtons => Properties.Buttons.Count > 0 ? Properties.Buttons : new[] { dropDownButton };
        internal virtual Form CreatePopupForm() => null;
        internal virtual object GetPopupValue() => EditValue;
        internal virtual void UpdatePopup() { }
        public virtual void ShowPopup()
        {
            if (IsPopupOpen || Properties.ReadOnly) return;
            popupForm ??= CreatePopupForm();
            if (popupForm == null) return;
            UpdatePopup();
            popupForm.StartPosition = FormStartPosition.Manual;
            popupForm.Location = PointToScreen(new Point(0, Height));
            if (popupForm.Width < Width) popupForm.Width = Width;
            popupForm.Show(FindForm());
            MaskBox.Focus();
        }
        public void ClosePopup() => ClosePopup(PopupCloseMode.Normal, true);
        internal void ClosePopup(PopupCloseMode mode, bool accept)
        {
            if (!IsPopupOpen) return;
            var e = new CloseUpEventArgs(GetPopupValue(), accept, mode);
            OnPopupClosing(e);
            popupForm.Hide();
            CloseUp?.Invoke(this, e);
            if (e.AcceptValue) AcceptPopupValue(e.Value);
        }
        protected virtual void OnPopupClosing(CloseUpEventArgs e) { }
        protected virtual void AcceptPopupValue(object value) => EditValue = value;
        internal override void OnEditorButtonClick(EditorButton button)
        {
            if (button != dropDownButton && button.Kind != ButtonPredefines.Combo && button.Kind != ButtonPredefines.DropDown) { base.OnEditorButtonClick(button); return; }
            if (IsPopupOpen) ClosePopup(PopupCloseMode.ButtonClick, true); else ShowPopup();
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (IsPopupOpen && (e.KeyData == Keys.Escape || e.KeyData == Keys.Enter))
            {
                ClosePopup(PopupCloseMode.CloseUpKey, e.KeyData == Keys.Enter);
                e.Handled = e.SuppressKeyPress = true;
                return;
            }
            if (e.KeyData == Keys.F4 || e.KeyData == (Keys.Alt | Keys.Down)) { ShowPopup(); e.Handled = true; return; }
            base.OnKeyDown(e);
        }
        protected override void OnLeave(EventArgs e) { if (IsPopupOpen && !popupForm.ContainsFocus) ClosePopup(PopupCloseMode.Immediate, true); base.OnLeave(e); }
        protected override void Dispose(bool disposing) { if (disposing) popupForm?.Dispose(); base.Dispose(disposing); }
    }

    public class DateEdit : PopupBaseEdit
    {
        public override string EditorTypeName => "DateEdit";
        public new RepositoryItemDateEdit Properties => (RepositoryItemDateEdit)base.Properties;
        internal override Form CreatePopupForm() => new PopupDateEditForm(this);
        internal override object GetPopupValue() => ((PopupDateEditForm)PopupFormCore).Calendar.SelectionStart;
        internal override void UpdatePopup() { if (EditValue is DateTime d) ((PopupDateEditForm)PopupFormCore).Calendar.SetDate(d); }
    }

    public class ComboBoxEdit : PopupBaseEdit
    {
        public override string EditorTypeName => "ComboBoxEdit";
        public new RepositoryItemComboBox Properties => (RepositoryItemComboBox)base.Properties;
        internal int SelectedIndex { get => Properties.Items.IndexOf(Properties.Items.Cast<object>().FirstOrDefault(i => Equals(ItemValue(i), EditValue))); set => EditValue = value >= 0 && value < Properties.Items.Count ? ItemValue(Properties.Items[value]) : null; }
        internal virtual object ItemValue(object item) => item;
        internal virtual string ItemText(object item) => Properties.PopupDisplayFormat.IsEmpty ? Properties.GetDisplayText(item) : Properties.PopupDisplayFormat.GetDisplayText(item);
        internal override Form CreatePopupForm() => new PopupListForm(this, () => Properties.Items.Cast<object>().Select(ItemText).ToList(), () => SelectedIndex, i => SelectedIndex = i);
        internal override object GetPopupValue() { var i = ((PopupListForm)PopupFormCore).List.SelectedIndex; return i >= 0 ? ItemValue(Properties.Items[i]) : EditValue; }
        internal override void UpdatePopup() => ((PopupListForm)PopupFormCore).Reload();
        protected override void ParseEditorValue()
        {
            var match = Properties.Items.Cast<object>().FirstOrDefault(i => string.Equals(ItemText(i), Text, StringComparison.CurrentCultureIgnoreCase));
            if (match != null) EditValue = ItemValue(match);
            else if (Properties.TextEditStyle == TextEditStyles.Standard && this is not ImageComboBoxEdit) base.ParseEditorValue();
        }
        internal override void OnMaskBoxTextChanged() { }
    }

    public class ImageComboBoxEdit : ComboBoxEdit
    {
        public override string EditorTypeName => "ImageComboBoxEdit";
        public new RepositoryItemImageComboBox Properties => (RepositoryItemImageComboBox)base.Properties;
        internal override object ItemValue(object item) => item is ImageComboBoxItem i ? i.Value : item;
        internal override string ItemText(object item) => item is ImageComboBoxItem i ? i.Description : base.ItemText(item);
        internal override string GetDisplayText(object value)
        {
            var item = Properties.Items.OfType<ImageComboBoxItem>().FirstOrDefault(i => Equals(i.Value, value));
            return item != null ? item.Description : base.GetDisplayText(value);
        }
        public void SelectItemByDescription(string description)
        {
            var item = Properties.Items.OfType<ImageComboBoxItem>().FirstOrDefault(i => i.Description == description);
            EditValue = item?.Value;
        }
    }

    /// <summary>Base of the lookup editors: incremental search of a list while typing.</summary>
    public class LookUpEditBase : PopupBaseEdit
    {
        public override string EditorTypeName => "LookUpEditBase";
        public new RepositoryItemLookUpEditBase Properties => (RepositoryItemLookUpEditBase)base.Properties;
        protected string AutoSearchText { get; set; } = string.Empty;
        protected virtual string GetAutoSearchTextFilter() => AutoSearchText ?? string.Empty;
        internal override void OnMaskBoxTextChanged() { }
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.Handled || Properties.ReadOnly || Properties.TextEditStyle != TextEditStyles.Standard || (char.IsControl(e.KeyChar) && e.KeyChar != '\b')) return;
            var text = Text;
            int start = SelectionStart, length = SelectionLength;
            if (e.KeyChar == '\b')
            {
                if (length == 0 && start > 0) { start--; length = 1; }
                text = text.Remove(start, length);
            }
            else { text = text.Remove(start, length).Insert(start, e.KeyChar.ToString()); start++; }
            e.Handled = true;
            SetTextCore(text);
            SelectionStart = start;
            ProcessText(new KeyPressHelper(text, start, e.KeyChar), true, e.KeyChar, true);
        }
        protected virtual void ProcessText(KeyPressHelper helper, bool canImmediatePopup, char pressedKey, bool partialSearch)
        {
            AutoSearchText = helper.Text;
            if (canImmediatePopup && Properties.ImmediatePopup) ShowPopup();
        }
        /// <summary>Takes a typed text as the new value: a matching row's key, else the text itself when allowed.</summary>
        protected virtual void ProcessNewValueCore(bool fromPopup, string text) => EditValue = string.IsNullOrEmpty(text) ? null : text;
    }

    public class LookUpEdit : LookUpEditBase
    {
        bool isDisplayTextValid = true;
        public override string EditorTypeName => "LookUpEdit";
        public new RepositoryItemLookUpEdit Properties => (RepositoryItemLookUpEdit)base.Properties;
        protected PopupLookUpEditForm PopupForm => PopupFormCore as PopupLookUpEditForm;
        internal override Form CreatePopupForm() => new PopupLookUpEditForm(this);
        internal override void OnMaskBoxTextChanged() => isDisplayTextValid = false;
        internal override object GetPopupValue() => PopupForm.ResultValue;
        internal override void UpdatePopup() { Properties.Adapter.FilterPrefix = null; PopupForm.Filter.FilterPrefix = null; PopupForm.SetResultValue(EditValue); }
        internal override string GetDisplayText(object value) => Properties.GetDisplayValueText(value);
        void MaskBoxTextModified() { isDisplayTextValid = false; if (IsMaskBoxAvailable && Text != AutoSearchText && AutoSearchText != null) { SetTextCore(AutoSearchText); SelectionStart = AutoSearchText.Length; } }
        protected override void ProcessText(KeyPressHelper helper, bool canImmediatePopup, char pressedKey, bool partialSearch)
        {
            base.ProcessText(helper, canImmediatePopup, pressedKey, partialSearch);
            var a = Properties.Adapter;
            var index = a.FindDisplayTextIndex(helper.Text, partialSearch, Properties.CaseSensitiveSearch);
            isDisplayTextValid = index >= 0;
            if (index < 0) return;
            EditValue = a.GetValueAtIndex(Properties.ValueMember, index);
            SelectionStart = Math.Min(helper.SelectionStart, Text.Length);
            SelectionLength = Text.Length - SelectionStart;
            if (IsPopupOpen) PopupForm.SelectedIndex = index;
        }
        protected override void ProcessNewValueCore(bool fromPopup, string text)
        {
            var index = Properties.Adapter.FindDisplayTextIndex(text, false, Properties.CaseSensitiveSearch);
            if (index >= 0) EditValue = Properties.Adapter.GetValueAtIndex(Properties.ValueMember, index);
            else base.ProcessNewValueCore(fromPopup, text);
        }
        protected override void ParseEditorValue()
        {
            if (isDisplayTextValid) return;
            isDisplayTextValid = true;
            if (string.IsNullOrEmpty(Text)) EditValue = null;
            else
            {
                var index = Properties.Adapter.FindDisplayTextIndex(Text, false, Properties.CaseSensitiveSearch);
                if (index >= 0) EditValue = Properties.Adapter.GetValueAtIndex(Properties.ValueMember, index);
            }
            UpdateDisplayText();
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (IsPopupOpen && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down))
            {
                PopupForm.SelectedIndex = Math.Max(0, Math.Min(PopupForm.RowCount - 1, PopupForm.SelectedIndex + (e.KeyCode == Keys.Up ? -1 : 1)));
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
    }

    public class CheckEdit : BaseEdit
    {
        readonly CheckBox box;
        bool updating;
        public CheckEdit()
        {
            box = new CheckBox { Dock = DockStyle.Fill, AutoCheck = true };
            box.CheckedChanged += (s, e) => { if (!updating) EditValue = box.Checked; };
            box.KeyDown += (s, e) => ForwardKeyDown(e);
            Controls.Add(box);
            EditValue = false;
            OnPropertiesChanged();
        }
        public override string EditorTypeName => "CheckEdit";
        public new RepositoryItemCheckEdit Properties => (RepositoryItemCheckEdit)base.Properties;
        public override string Text { get => Properties.Caption ?? string.Empty; set => Properties.Caption = value; }
        internal override void OnPropertiesChanged() { base.OnPropertiesChanged(); if (box != null) { box.Text = Properties.Caption; box.AutoCheck = !Properties.ReadOnly; } }
        internal override void UpdateDisplayText() { if (box == null) return; updating = true; try { box.Checked = EditValue is true; } finally { updating = false; } }
        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); box.Focus(); }
    }

    public class RadioGroup : BaseEdit
    {
        readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
        bool updating;
        public RadioGroup() { Controls.Add(panel); OnPropertiesChanged(); }
        public override string EditorTypeName => "RadioGroup";
        public new RepositoryItemRadioGroup Properties => (RepositoryItemRadioGroup)base.Properties;
        internal override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            if (panel == null || Properties.Items.IsUpdating) return;
            panel.Controls.Clear();
            foreach (var item in Properties.Items)
            {
                var radio = new RadioButton { Text = item.Description, Tag = item, AutoSize = true, Enabled = !Properties.ReadOnly };
                radio.CheckedChanged += (s, e) => { if (!updating && ((RadioButton)s).Checked) EditValue = ((RadioGroupItem)((Control)s).Tag).Value; };
                panel.Controls.Add(radio);
            }
            UpdateDisplayText();
        }
        internal override void UpdateDisplayText()
        {
            if (panel == null) return;
            updating = true;
            try { foreach (RadioButton r in panel.Controls) r.Checked = Equals(((RadioGroupItem)r.Tag).Value, EditValue); } finally { updating = false; }
        }
    }

    public class PictureEdit : BaseEdit
    {
        readonly PictureBox picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
        public PictureEdit() { Controls.Add(picture); Size = new Size(100, 96); }
        public override string EditorTypeName => "PictureEdit";
        public Image Image { get => EditValue as Image; set => EditValue = value; }
        internal override void UpdateDisplayText() { if (picture != null) picture.Image = EditValue as Image ?? (EditValue is byte[] bytes ? Image.FromStream(new System.IO.MemoryStream(bytes)) : null); }
    }

    public class XtraMessageBoxArgs
    {
        public IWin32Window Owner { get; set; }
        public string Text { get; set; }
        public string Caption { get; set; }
        public DialogResult[] Buttons { get; set; }
        public Icon Icon { get; set; }
        public int DefaultButtonIndex { get; set; }
    }

    /// <summary>The message box window: icon, message and one button per result.</summary>
    public class XtraMessageBoxForm : XtraForm
    {
        readonly PictureBox iconBox = new PictureBox { SizeMode = PictureBoxSizeMode.AutoSize, Location = new Point(12, 12) };
        readonly Label messageLabel = new Label { AutoSize = true, MaximumSize = new Size(480, 0) };
        public XtraMessageBoxForm() { Controls.Add(iconBox); Controls.Add(messageLabel); KeyPreview = true; }
        public XtraMessageBoxArgs Message { get; private set; }
        protected SimpleButton[] Buttons { get; set; } = new SimpleButton[0];
        protected virtual void CreateButtons()
        {
            var results = Message.Buttons ?? new[] { DialogResult.OK };
            Buttons = new SimpleButton[results.Length];
            for (int i = 0; i < results.Length; i++)
            {
                // Button captions are the enum names here, such as "OK" or "Cancel". DevExpress
                // takes them from its localizer.
                var button = new SimpleButton { Text = results[i].ToString(), DialogResult = results[i] };
                button.Width = Math.Max(button.Width, button.CalcBestSize().Width);
                Buttons[i] = button;
                Controls.Add(button);
                if (results[i] == DialogResult.Cancel || results.Length == 1) CancelButton = button;
            }
            if (Message.DefaultButtonIndex >= 0 && Message.DefaultButtonIndex < Buttons.Length) AcceptButton = Buttons[Message.DefaultButtonIndex];
        }
        void CalcIconBounds() { iconBox.Image = Message.Icon?.ToBitmap(); iconBox.Visible = iconBox.Image != null; }
        void CalcMessageBounds() { messageLabel.Text = Message.Text; messageLabel.Location = new Point(iconBox.Image != null ? iconBox.Right + 12 : 12, 12); }
        void CalcFinalSizes(bool _)
        {
            int buttonsWidth = Buttons.Sum(b => b.Width + 6);
            int top = Math.Max(messageLabel.Bottom, iconBox.Image != null ? iconBox.Bottom : 0) + 16;
            ClientSize = new Size(Math.Max(messageLabel.Right + 12, buttonsWidth + 18), top + (Buttons.Length > 0 ? Buttons.Max(b => b.Height) : 0) + 12);
            int x = (ClientSize.Width - buttonsWidth) / 2;
            foreach (var b in Buttons) { b.Location = new Point(x, top); x += b.Width + 6; }
            if (AcceptButton is Control accept) ActiveControl = accept;
        }
        internal DialogResult ShowMessageBoxDialog(XtraMessageBoxArgs message)
        {
            Message = message;
            Text = message.Caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            StartPosition = message.Owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            CreateButtons();
            CalcIconBounds();
            CalcMessageBounds();
            CalcFinalSizes(false);
            return ShowDialog(message.Owner);
        }
    }

    public static class XtraMessageBox
    {
        /// <summary>
        /// messageBeepSound is ignored in this stub, so no sound plays. In DevExpress it picks the
        /// system sound played when the box opens.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, DialogResult[] buttons, Icon icon, int defaultButton, MessageBoxIcon messageBeepSound)
        {
            using var form = new XtraMessageBoxForm();
            return form.ShowMessageBoxDialog(new XtraMessageBoxArgs { Owner = owner, Text = text, Caption = caption, Buttons = buttons, Icon = icon, DefaultButtonIndex = defaultButton });
        }
    }
}

namespace DevExpress.XtraEditors.Internal
{
    internal static class EditorsInternal { }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }
    public enum ButtonPredefines { Glyph, Close, Right, Left, Up, Down, OK, Plus, Minus, Redo, Undo, Delete, Search, Clear, Separator, Combo, Ellipsis, DropDown, SpinUp, SpinDown, SpinRight, SpinLeft }
    public enum SearchMode { OnlyInPopup, AutoComplete, AutoFilter, AutoSearch }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public class BeforeShowMenuEventArgs : EventArgs
    {
        public BeforeShowMenuEventArgs(DXPopupMenu menu) => Menu = menu;
        public DXPopupMenu Menu { get; }
    }
    public delegate void BeforeShowMenuEventHandler(object sender, BeforeShowMenuEventArgs e);

    public class ChangingEventArgs : CancelEventArgs
    {
        public ChangingEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; }
        public object NewValue { get; set; }
    }
    public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

    public class CloseUpEventArgs : EventArgs
    {
        public CloseUpEventArgs(object value, bool acceptValue, PopupCloseMode closeMode) { Value = value; AcceptValue = acceptValue; CloseMode = closeMode; }
        public object Value { get; set; }
        public bool AcceptValue { get; set; }
        public PopupCloseMode CloseMode { get; }
    }
    public delegate void CloseUpEventHandler(object sender, CloseUpEventArgs e);

    /// <summary>A collection that tells its owner when it changed (after EndUpdate when batched).</summary>
    public class NotifyingCollection<T> : Collection<T>
    {
        int updateCount;
        internal event EventHandler CollectionChanged;
        internal bool IsUpdating => updateCount > 0;
        public void BeginUpdate() => updateCount++;
        public void EndUpdate() { if (updateCount > 0 && --updateCount == 0) OnChanged(); }
        public void AddRange(IEnumerable<T> items) { BeginUpdate(); try { foreach (var i in items) Add(i); } finally { EndUpdate(); } }
        void OnChanged() { if (updateCount == 0) CollectionChanged?.Invoke(this, EventArgs.Empty); }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); OnChanged(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); OnChanged(); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); OnChanged(); }
        protected override void ClearItems() { base.ClearItems(); OnChanged(); }
    }

    public class ComboBoxItemCollection : NotifyingCollection<object> { }

    public class EditorButton
    {
        public EditorButton() : this(ButtonPredefines.Ellipsis) { }
        public EditorButton(ButtonPredefines kind) => Kind = kind;
        public ButtonPredefines Kind { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; } = true;
    }
    public class EditorButtonCollection : NotifyingCollection<EditorButton> { }

    public class ImageComboBoxItem
    {
        public ImageComboBoxItem() { }
        public ImageComboBoxItem(string description, object value, int imageIndex = -1) { Description = description; Value = value; ImageIndex = imageIndex; }
        public string Description { get; set; }
        public object Value { get; set; }
        public int ImageIndex { get; set; } = -1;
        public override string ToString() => Description;
    }

    /// <summary>The text state at a key press in a lookup editor.</summary>
    public class KeyPressHelper
    {
        public KeyPressHelper(string text, int selectionStart, char charValue) { Text = text ?? string.Empty; SelectionStart = selectionStart; CharValue = charValue; }
        public string Text { get; }
        public int SelectionStart { get; }
        public char CharValue { get; }
        public int? GetCorrectedAutoSearchSelectionStart(string text, char pressedKey)
        {
            if (text == null) return null;
            var start = pressedKey == '\b' ? SelectionStart : Math.Max(SelectionStart, Text.Length);
            return Math.Min(start, text.Length);
        }
    }

    public class LookUpColumnInfo
    {
        public LookUpColumnInfo() { }
        public LookUpColumnInfo(string fieldName, string caption = null) { FieldName = fieldName; Caption = caption ?? fieldName; }
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; } = true;
        public DevExpress.Data.ColumnSortOrder SortOrder { get; set; }
    }
    public class LookUpColumnInfoCollection : NotifyingCollection<LookUpColumnInfo> { }

    public class RadioGroupItem
    {
        public RadioGroupItem() { }
        public RadioGroupItem(object value, string description) { Value = value; Description = description; }
        public object Value { get; set; }
        public string Description { get; set; }
    }
    public class RadioGroupItemCollection : NotifyingCollection<RadioGroupItem> { }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    /// <summary>Shows errors next to controls: those set, those the bound data reports (IDataErrorInfo) and failed bindings.</summary>
    public class DXErrorProvider : Component, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
        readonly ErrorProvider provider = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };
        readonly Dictionary<Control, string> errors = new Dictionary<Control, string>();
        readonly HashSet<Binding> watched = new HashSet<Binding>();
        public DXErrorProvider() { }
        public DXErrorProvider(IContainer container) : this() => container?.Add(this);
        public event BindingCompleteEventHandler BindingError;
        public ContainerControl ContainerControl { get => provider.ContainerControl; set { provider.ContainerControl = value; WatchBindings(); } }
        public string DataMember { get => provider.DataMember; set => provider.DataMember = value; }
        public object DataSource { get => provider.DataSource; set { provider.DataSource = value; WatchBindings(); } }
        void WatchBindings()
        {
            if (ContainerControl == null) return;
            foreach (var binding in All(ContainerControl).SelectMany(c => c.DataBindings.Cast<Binding>()).Where(b => watched.Add(b)))
                binding.BindingComplete += HandleBindingComplete;
        }
        void HandleBindingComplete(object sender, BindingCompleteEventArgs e)
        {
            if (e.BindingCompleteState == BindingCompleteState.Success) { ShowDataErrors(); return; }
            BindingError?.Invoke(this, e);
            if (!e.Cancel && e.Binding?.Control != null) SetError(e.Binding.Control, e.ErrorText);
        }
        /// <summary>Shows at each control bound to the current item the error that the item reports for its field.</summary>
        void ShowDataErrors()
        {
            var current = DataSource == null ? null : ContainerControl?.BindingContext[DataSource, DataMember].Current;
            foreach (var b in watched.Where(b => b.Control != null && current is IDataErrorInfo && ReferenceEquals(b.BindingManagerBase?.Current, current)))
                SetError(b.Control, ((IDataErrorInfo)current)[b.BindingMemberInfo.BindingField]);
        }
        public void SetError(Control control, string errorText)
        {
            if (control == null) return;
            if (string.IsNullOrEmpty(errorText)) errors.Remove(control); else errors[control] = errorText;
            provider.SetError(control, errorText ?? string.Empty);
        }
        public string GetError(Control control)
        {
            if (control == null) return string.Empty;
            return errors.TryGetValue(control, out var text) ? text : provider.GetError(control);
        }
        public IList<Control> GetControlsWithError()
        {
            var result = errors.Keys.ToList();
            var root = ContainerControl;
            if (root != null) result.AddRange(All(root).Where(c => !errors.ContainsKey(c) && !string.IsNullOrEmpty(provider.GetError(c))));
            return result;
        }
        static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        protected override void Dispose(bool disposing)
        {
            if (disposing) { foreach (var b in watched) b.BindingComplete -= HandleBindingComplete; provider.Dispose(); }
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.XtraEditors.ListControls
{
    /// <summary>Reads values and rows of a list editor's data source.</summary>
    public class ListDataAdapter : DevExpress.Data.ListSourceDataController
    {
        object dataSource;
        IBindingList bindingList;
        public event EventHandler DataSourceChanged;
        [Obsolete("Subscribe to DataSourceChanged as well.")]
        public event ListChangedEventHandler ListChanged;
        internal object DataSource
        {
            get => dataSource;
            set
            {
                if (ReferenceEquals(dataSource, value)) return;
                if (bindingList != null) bindingList.ListChanged -= HandleListChanged;
                dataSource = value;
                ListSource = ToList(value);
                bindingList = ListSource as IBindingList;
                if (bindingList != null) bindingList.ListChanged += HandleListChanged;
                DataSourceChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        void HandleListChanged(object sender, ListChangedEventArgs e) { OnListSourceChanged(); ListChanged?.Invoke(this, e); }
        internal virtual IList Rows => ListSource;
        internal int Count => Rows?.Count ?? 0;
        internal object this[int index] => index >= 0 && index < Count ? Rows[index] : null;
        internal object GetFieldValue(object row, string field)
        {
            if (row == null || string.IsNullOrEmpty(field)) return row;
            return (GetProperty(field) ?? TypeDescriptor.GetProperties(row).Find(field, true))?.GetValue(row);
        }
        public int FindValueIndex(string field, object value)
        {
            for (int i = 0; i < Count; i++) if (Equals(GetFieldValue(this[i], field), value)) return i;
            return -1;
        }
        public object GetValueAtIndex(string field, int index) => index >= 0 && index < Count ? GetFieldValue(this[index], field) : null;
    }

    public class LookUpColumnDescriptor
    {
        internal LookUpColumnDescriptor(PropertyDescriptor descriptor) => PropertyDescriptor = descriptor;
        public PropertyDescriptor PropertyDescriptor { get; }
    }

    /// <summary>The rows of a lookup editor, filtered by the text typed in its popup.</summary>
    public class LookUpListDataAdapter : ListDataAdapter
    {
        string filterPrefix;
        IList filtered;
        public LookUpListDataAdapter(RepositoryItemLookUpEdit item) => Item = item;
        public RepositoryItemLookUpEdit Item { get; }
        public string FilterPrefix { get => filterPrefix; set { filterPrefix = value; filtered = null; } }
        public virtual string FilterField => Item.DisplayMember;
        public bool IsCascadingLookup => !ReferenceEquals(Item.CascadingCriteria, null);
        protected override void OnListSourceChanged() => filtered = null;
        protected virtual CriteriaOperator CreateFilterCriteria(CriteriaOperator criteria)
        {
            var search = string.IsNullOrEmpty(FilterPrefix) ? null : new FunctionOperator(Item.SearchMode == SearchMode.AutoFilter ? FunctionOperatorType.Contains : FunctionOperatorType.StartsWith, new OperandProperty(FilterField), FilterPrefix);
            return Item.RaisePopupFilterCore(search, IsCascadingLookup ? CriteriaOperator.And(criteria, Item.CascadingCriteria) : criteria);
        }
        internal override IList Rows
        {
            get
            {
                if (filtered != null || ListSource == null) return filtered ?? ListSource;
                var criteria = CreateFilterCriteria(null);
                return filtered = ReferenceEquals(criteria, null) ? ListSource : ListSource.Cast<object>().Where(criteria.Fit).ToList();
            }
        }
        public LookUpColumnDescriptor FindColumn(string name)
        {
            var descriptor = string.IsNullOrEmpty(name) ? null : GetProperty(name) ?? (Count > 0 && this[0] != null ? TypeDescriptor.GetProperties(this[0]).Find(name, true) : null);
            return descriptor == null ? null : new LookUpColumnDescriptor(descriptor);
        }
        public int FindRowByValue(string field, object value)
        {
            for (int i = 0; i < RowCount; i++) if (Equals(GetFieldValue(ListSource[i], field), value)) return i;
            return DevExpress.Data.DataController.InvalidRow;
        }
        internal object GetRowByValue(object value) { var i = FindRowByValue(Item.ValueMember, value); return i == DevExpress.Data.DataController.InvalidRow ? null : ListSource[i]; }
        internal int FindDisplayTextIndex(string text, bool partial, bool caseSensitive)
        {
            if (string.IsNullOrEmpty(text)) return -1;
            var comparison = caseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
            for (int i = 0; i < Count; i++)
            {
                var display = Item.GetDisplayTextCore(Item.Format, GetFieldValue(this[i], Item.DisplayMember));
                if (partial ? display.StartsWith(text, comparison) : string.Equals(display, text, comparison)) return i;
            }
            return -1;
        }
    }
}

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, TimeSpan, TimeSpanAdvancingCaret, Custom }

    /// <summary>Named mask settings of a text editor; the value type and culture are used when parsing typed text.</summary>
    public class MaskSettings
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public Type MaskManagerType { get => Get("MaskManagerType") as Type; set => Set("MaskManagerType", value); }
        public string MaskExpression { get => Get("mask") as string; set => Set("mask", value); }
        public void Set(string name, object value) => values[name] = value;
        internal object Get(string name) => values.TryGetValue(name, out var v) ? v : null;
        public T Configure<T>(Action<T> configure) where T : new()
        {
            var settings = new T();
            if (settings is DevExpress.Data.Mask.Internal.MaskSettings<MaskType> typed) typed.Owner = this;
            if (typeof(T).Name == "Numeric") MaskManagerType = typeof(DevExpress.Data.Mask.NumericMaskManager);
            configure?.Invoke(settings);
            return settings;
        }
        internal void Assign(MaskSettings source) { values.Clear(); foreach (var kv in source.values) values[kv.Key] = kv.Value; }
    }
}

namespace DevExpress.XtraEditors.Popup
{
    public class LookUpPopupFilter
    {
        readonly PopupLookUpEditForm form;
        internal LookUpPopupFilter(PopupLookUpEditForm form) => this.form = form;
        public string FilterPrefix { get => form.Adapter.FilterPrefix; set { form.Adapter.FilterPrefix = value; form.Reload(); } }
    }

    /// <summary>A borderless window that shows under its editor without taking focus.</summary>
    internal class PopupListForm : Form
    {
        readonly Func<IList<string>> items;
        readonly Func<int> getIndex;
        readonly Action<int> accept;
        internal readonly ListBox List = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        internal PopupListForm(PopupBaseEdit owner, Func<IList<string>> items, Func<int> getIndex, Action<int> accept)
        {
            Owner = null; this.items = items; this.getIndex = getIndex; this.accept = accept;
            FormBorderStyle = FormBorderStyle.None; ShowInTaskbar = false; Size = new Size(200, 160);
            Controls.Add(List);
            List.MouseClick += (s, e) => owner.ClosePopup(PopupCloseMode.Normal, true);
        }
        protected override bool ShowWithoutActivation => true;
        internal void Reload() { List.BeginUpdate(); List.Items.Clear(); foreach (var i in items()) List.Items.Add(i ?? string.Empty); List.EndUpdate(); var index = getIndex(); List.SelectedIndex = index < List.Items.Count ? index : -1; }
    }

    public class PopupLookUpEditForm : Form
    {
        readonly LookUpEdit owner;
        readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        internal PopupLookUpEditForm(LookUpEdit owner)
        {
            this.owner = owner;
            Filter = new LookUpPopupFilter(this);
            FormBorderStyle = FormBorderStyle.None; ShowInTaskbar = false; Size = new Size(250, 180);
            Controls.Add(list);
            list.MouseClick += (s, e) => EnterValue();
        }
        protected override bool ShowWithoutActivation => true;
        internal LookUpListDataAdapter Adapter => owner.Properties.Adapter;
        public LookUpPopupFilter Filter { get; }
        public int SelectedIndex { get => list.SelectedIndex; set { if (list.Items.Count == 0) Reload(); list.SelectedIndex = value >= -1 && value < list.Items.Count ? value : -1; } }
        internal int RowCount => list.Items.Count;
        internal object ResultValue => SelectedIndex >= 0 ? Adapter.GetValueAtIndex(owner.Properties.ValueMember, SelectedIndex) : owner.EditValue;
        internal void Reload()
        {
            var p = owner.Properties;
            var columns = p.Columns.Where(c => c.Visible).ToList();
            list.BeginUpdate();
            list.Items.Clear();
            for (int i = 0; i < Adapter.Count; i++)
            {
                var row = Adapter[i];
                // Each row is a single text line in a list box, with the visible columns joined by
                // three spaces. The DevExpress lookup popup shows them as separate columns under
                // headers.
                list.Items.Add(columns.Count == 0 ? p.GetDisplayTextCore(p.Format, Adapter.GetFieldValue(row, p.DisplayMember))
                    : string.Join("   ", columns.Select(c => Convert.ToString(Adapter.GetFieldValue(row, c.FieldName), CultureInfo.CurrentCulture))));
            }
            list.EndUpdate();
        }
        public void ProcessKeyPress(KeyPressEventArgs e)
        {
            var p = owner.Properties;
            for (int i = 0; i < Adapter.Count; i++)
                if (p.GetDisplayTextCore(p.Format, Adapter.GetFieldValue(Adapter[i], p.DisplayMember)).StartsWith(e.KeyChar.ToString(), StringComparison.CurrentCultureIgnoreCase)) { SelectedIndex = i; e.Handled = true; return; }
        }
        internal void SetResultValue(object value) { Reload(); SelectedIndex = Adapter.FindValueIndex(owner.Properties.ValueMember, value); }
        void EnterValue() => owner.ClosePopup(PopupCloseMode.Normal, true);
    }

    public class PopupDateEditForm : Form
    {
        /// <summary>
        /// The drop-down is a plain MonthCalendar, without the Today and Clear buttons of the
        /// DevExpress date popup.
        /// </summary>
        internal readonly MonthCalendar Calendar = new MonthCalendar { MaxSelectionCount = 1 };
        internal PopupDateEditForm(DateEdit owner)
        {
            FormBorderStyle = FormBorderStyle.None; ShowInTaskbar = false;
            Controls.Add(Calendar);
            ClientSize = Calendar.Size;
            Calendar.DateSelected += (s, e) => owner.ClosePopup(PopupCloseMode.Normal, true);
        }
        protected override bool ShowWithoutActivation => true;
    }
}

namespace DevExpress.XtraEditors.Registrator
{
    public enum EditImageIndexes { TextEdit, ButtonEdit, CheckEdit, ComboBoxEdit, DateEdit, LookUpEdit, MemoEdit, PictureEdit, RadioGroup, ImageComboBoxEdit, HyperLinkEdit }

    public class EditorClassInfo
    {
        /// <summary>
        /// This stub keeps only the name, the editor type and the repository item type. It drops
        /// viewInfoType, painter, designTimeVisible and imageIndex, which DevExpress keeps on the
        /// class info.
        /// </summary>
        public EditorClassInfo(string name, Type editorType, Type propertiesType, Type viewInfoType, object painter, bool designTimeVisible, EditImageIndexes imageIndex)
        { Name = name; EditorType = editorType; PropertiesType = propertiesType; }
        public string Name { get; }
        public Type EditorType { get; }
        public Type PropertiesType { get; }
    }

    public class EditorClassInfoCollection : Collection<EditorClassInfo>
    {
        public EditorClassInfo this[string name] => this.FirstOrDefault(i => i.Name == name);
        protected override void InsertItem(int index, EditorClassInfo item)
        {
            var old = this[item.Name];
            if (old != null) Remove(old);
            base.InsertItem(Math.Min(index, Count), item);
        }
    }

    /// <summary>Which editor and repository item belong to an editor name.</summary>
    public class EditorRegistrationInfo
    {
        public static EditorRegistrationInfo Default { get; } = new EditorRegistrationInfo();
        public EditorClassInfoCollection Editors { get; } = new EditorClassInfoCollection();
        EditorRegistrationInfo()
        {
            void Add(string name, Type editor, Type item) => Editors.Add(new EditorClassInfo(name, editor, item, null, null, true, EditImageIndexes.TextEdit));
            Add("BaseEdit", typeof(BaseEdit), typeof(RepositoryItem));
            Add("TextEdit", typeof(TextEdit), typeof(RepositoryItemTextEdit));
            // MemoEdit gets a plain RepositoryItemTextEdit here, HyperLinkEdit a
            // RepositoryItemButtonEdit and PictureEdit a base RepositoryItem. DevExpress gives
            // them RepositoryItemMemoEdit, RepositoryItemHyperLinkEdit and
            // RepositoryItemPictureEdit, each with its own settings.
            Add("MemoEdit", typeof(MemoEdit), typeof(RepositoryItemTextEdit));
            Add("ButtonEdit", typeof(ButtonEdit), typeof(RepositoryItemButtonEdit));
            Add("HyperLinkEdit", typeof(HyperLinkEdit), typeof(RepositoryItemButtonEdit));
            // PopupBaseEdit gets a RepositoryItemButtonEdit in this stub. DevExpress has
            // RepositoryItemPopupBase, which carries the popup settings.
            Add("PopupBaseEdit", typeof(PopupBaseEdit), typeof(RepositoryItemButtonEdit));
            Add("DateEdit", typeof(DateEdit), typeof(RepositoryItemDateEdit));
            Add("ComboBoxEdit", typeof(ComboBoxEdit), typeof(RepositoryItemComboBox));
            Add("ImageComboBoxEdit", typeof(ImageComboBoxEdit), typeof(RepositoryItemImageComboBox));
            Add("LookUpEditBase", typeof(LookUpEditBase), typeof(RepositoryItemLookUpEditBase));
            Add("LookUpEdit", typeof(LookUpEdit), typeof(RepositoryItemLookUpEdit));
            Add("CheckEdit", typeof(CheckEdit), typeof(RepositoryItemCheckEdit));
            Add("RadioGroup", typeof(RadioGroup), typeof(RepositoryItemRadioGroup));
            Add("PictureEdit", typeof(PictureEdit), typeof(RepositoryItem));
        }
    }
}

namespace DevExpress.XtraEditors.ViewInfo { public class LookUpEditViewInfo { } }
namespace DevExpress.XtraEditors.Drawing { public class ButtonEditPainter { } }
