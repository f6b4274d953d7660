// Stands in for DevExpress WinForms (XtraEditors.Repository): editor settings that configure the editors made from them.
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.ListControls;
using DevExpress.XtraEditors.Registrator;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Settings of an editor; an editor owns one, a grid column can share one for its cells.</summary>
    public class RepositoryItem : Component, ISupportInitialize, ICloneable
    {
        int updateCount;
        bool readOnly, allowFocused = true;
        BorderStyles borderStyle;
        public RepositoryItem()
        {
            Appearance.Changed += (s, e) => OnPropertiesChanged();
            CreateLookAndFeel();
        }
        internal event EventHandler PropertiesChanged;
        [Browsable(false)] public virtual string EditorTypeName => "BaseEdit";
        [Browsable(false)] public BaseEdit OwnerEdit { get; internal set; }
        public bool ReadOnly { get => readOnly; set { readOnly = value; OnPropertiesChanged(); } }
        public bool AllowFocused { get => allowFocused; set { allowFocused = value; OnPropertiesChanged(); } }
        public BorderStyles BorderStyle { get => borderStyle; set { borderStyle = value; OnPropertiesChanged(); } }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public FormatInfo EditFormat { get; } = new FormatInfo();
        protected virtual void CreateLookAndFeel() { }
        public void BeginUpdate() => updateCount++;
        public void EndUpdate() { if (updateCount > 0 && --updateCount == 0) OnPropertiesChanged(); }
        public virtual void BeginInit() => BeginUpdate();
        public virtual void EndInit() => EndUpdate();
        protected internal void OnPropertiesChanged() { if (updateCount == 0) PropertiesChanged?.Invoke(this, EventArgs.Empty); }
        public virtual void Assign(RepositoryItem item)
        {
            if (item == null) return;
            BeginUpdate();
            try
            {
                // Assign copies only the read-only, focus and border settings, the two formats,
                // and the back and fore colors that the source's appearance options mark as used;
                // the library's Assign also copies the whole appearance and many more settings.
                readOnly = item.ReadOnly; allowFocused = item.AllowFocused; borderStyle = item.BorderStyle;
                DisplayFormat.Assign(item.DisplayFormat); EditFormat.Assign(item.EditFormat);
                if (item.Appearance.Options.UseBackColor) Appearance.BackColor = item.Appearance.BackColor;
                if (item.Appearance.Options.UseForeColor) Appearance.ForeColor = item.Appearance.ForeColor;
            }
            finally { EndUpdate(); }
        }
        public virtual object Clone() { var clone = (RepositoryItem)Activator.CreateInstance(GetType()); clone.Assign(this); return clone; }
        /// <summary>Makes an editor configured by this item.</summary>
        internal BaseEdit CreateEditor()
        {
            var editor = (BaseEdit)Activator.CreateInstance(EditorRegistrationInfo.Default.Editors[EditorTypeName]?.EditorType ?? typeof(TextEdit));
            editor.Properties.Assign(this);
            return editor;
        }
        internal virtual string GetDisplayText(object value) => DisplayFormat.GetDisplayText(value);
        internal virtual string GetEditText(object value) => EditFormat.IsEmpty ? GetDisplayText(value) : EditFormat.GetDisplayText(value);
        internal virtual object ParseText(string text, object oldValue) => text;
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        int maxLength;
        char passwordChar;
        public override string EditorTypeName => "TextEdit";
        public event BeforeShowMenuEventHandler BeforeShowMenu;
        public Mask.MaskSettings MaskSettings { get; } = new Mask.MaskSettings();
        public int MaxLength { get => maxLength; set { maxLength = value; OnPropertiesChanged(); } }
        public char PasswordChar { get => passwordChar; set { passwordChar = value; OnPropertiesChanged(); } }
        internal void RaiseBeforeShowMenu(object sender, BeforeShowMenuEventArgs e) => BeforeShowMenu?.Invoke(sender, e);
        internal override string GetEditText(object value) => EditFormat.IsEmpty && DisplayFormat.FormatType == FormatType.Custom && value is IFormattable ? Convert.ToString(value, CultureInfo.CurrentCulture) : base.GetEditText(value);
        /// <summary>Typed text becomes a value of the mask's value type, or of the previous value's type.</summary>
        internal override object ParseText(string text, object oldValue)
        {
            var type = MaskSettings.Get("valueType") as Type ?? (oldValue != null && !(oldValue is string) ? oldValue.GetType() : null);
            if (type == null) return text;
            if (string.IsNullOrWhiteSpace(text)) return null;
            var culture = MaskSettings.Get("culture") as CultureInfo ?? CultureInfo.CurrentCulture;
            if (type == typeof(decimal) && decimal.TryParse(text, NumberStyles.Any, culture, out var d)) return d;
            try { return TypeDescriptor.GetConverter(type).ConvertFromString(null, culture, text.Trim()); }
            catch (Exception) { return oldValue; }
        }
        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemTextEdit t) { maxLength = t.MaxLength; passwordChar = t.PasswordChar; MaskSettings.Assign(t.MaskSettings); BeforeShowMenu = t.BeforeShowMenu; }
        }
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        TextEditStyles textEditStyle;
        public RepositoryItemButtonEdit() => Buttons.CollectionChanged += (s, e) => OnPropertiesChanged();
        public override string EditorTypeName => "ButtonEdit";
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public virtual TextEditStyles TextEditStyle { get => textEditStyle; set { textEditStyle = value; OnPropertiesChanged(); } }
        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemButtonEdit b) { textEditStyle = b.TextEditStyle; Buttons.Clear(); Buttons.AddRange(b.Buttons.ToList()); }
        }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        string caption = string.Empty;
        public override string EditorTypeName => "CheckEdit";
        public string Caption { get => caption; set { caption = value; OnPropertiesChanged(); } }
        public override void Assign(RepositoryItem item) { base.Assign(item); if (item is RepositoryItemCheckEdit c) caption = c.Caption; }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        public RepositoryItemComboBox() => Items.CollectionChanged += (s, e) => OnPropertiesChanged();
        public override string EditorTypeName => "ComboBoxEdit";
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
        public FormatInfo PopupDisplayFormat { get; } = new FormatInfo();
        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemComboBox c) { Items.Clear(); Items.AddRange(c.Items.ToList()); PopupDisplayFormat.Assign(c.PopupDisplayFormat); }
        }
    }

    public class RepositoryItemImageComboBox : RepositoryItemComboBox
    {
        public override string EditorTypeName => "ImageComboBoxEdit";
        public object SmallImages { get; set; }
        internal override string GetDisplayText(object value) => Items.OfType<ImageComboBoxItem>().FirstOrDefault(i => Equals(i.Value, value))?.Description ?? base.GetDisplayText(value);
    }

    public class RepositoryItemDateEdit : RepositoryItemButtonEdit
    {
        public override string EditorTypeName => "DateEdit";
        public RepositoryItemButtonEdit CalendarTimeProperties { get; } = new RepositoryItemButtonEdit();
        public VistaCalendarViewStyle VistaCalendarViewStyle { get; set; }
        public VistaCalendarInitialViewStyle VistaCalendarInitialViewStyle { get; set; }
        internal override string GetDisplayText(object value) => DisplayFormat.IsEmpty && value is DateTime d ? d.ToString(MaskSettings.MaskExpression is { Length: > 0 } m ? m : "d", CultureInfo.CurrentCulture) : base.GetDisplayText(value);
        internal override object ParseText(string text, object oldValue) =>
            string.IsNullOrWhiteSpace(text) ? null : DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var d) ? d : oldValue;
    }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        public RepositoryItemRadioGroup() => Items.CollectionChanged += (s, e) => OnPropertiesChanged();
        public override string EditorTypeName => "RadioGroup";
        public RadioGroupItemCollection Items { get; } = new RadioGroupItemCollection();
        public override void Assign(RepositoryItem item) { base.Assign(item); if (item is RepositoryItemRadioGroup r) { Items.Clear(); Items.AddRange(r.Items.ToList()); } }
    }

    public class RepositoryItemLookUpEditBase : RepositoryItemButtonEdit
    {
        object dataSource;
        string displayMember = string.Empty, valueMember = string.Empty;
        public override string EditorTypeName => "LookUpEditBase";
        /// <summary>
        /// Unlike the setters above, these auto-properties and the ones like them further down do
        /// not raise PropertiesChanged when set, whereas the library's setters for these settings
        /// notify of changes.
        /// </summary>
        public DefaultBoolean AllowNullInput { get; set; } = DefaultBoolean.Default;
        public bool CaseSensitiveSearch { get; set; }
        public bool ImmediatePopup { get; set; }
        public SearchMode SearchMode { get; set; } = SearchMode.AutoComplete;
        public object DataSource { get => dataSource; set { dataSource = value; OnDataSourceChanged(); } }
        public string DisplayMember { get => displayMember; set { displayMember = value ?? string.Empty; OnPropertiesChanged(); } }
        public string ValueMember { get => valueMember; set { valueMember = value ?? string.Empty; OnPropertiesChanged(); } }
        internal virtual void OnDataSourceChanged() => OnPropertiesChanged();
        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemLookUpEditBase l)
            {
                AllowNullInput = l.AllowNullInput; CaseSensitiveSearch = l.CaseSensitiveSearch; ImmediatePopup = l.ImmediatePopup; SearchMode = l.SearchMode;
                displayMember = l.DisplayMember; valueMember = l.ValueMember; DataSource = l.DataSource;
            }
        }
    }

    public delegate void PopupFilterEventHandler(object sender, PopupFilterEventArgs e);
    public class PopupFilterEventArgs : EventArgs
    {
        public PopupFilterEventArgs(CriteriaOperator criteria) => Criteria = criteria;
        public CriteriaOperator Criteria { get; set; }
    }

    public class RepositoryItemLookUpEdit : RepositoryItemLookUpEditBase
    {
        LookUpListDataAdapter dataAdapter;
        int sortColumnIndex = -1;
        public RepositoryItemLookUpEdit() => Columns.CollectionChanged += (s, e) => OnPropertiesChanged();
        public override string EditorTypeName => "LookUpEdit";
        public LookUpColumnInfoCollection Columns { get; } = new LookUpColumnInfoCollection();
        public int AutoSearchColumnIndex { get; set; }
        public int SortColumnIndex { get => sortColumnIndex; set { if (sortColumnIndex == value) return; sortColumnIndex = value; OnSortColumnIndexChanged(); } }
        public CriteriaOperator CascadingCriteria { get; set; }
        public event PopupFilterEventHandler PopupFilter;
        protected LookUpListDataAdapter DataAdapter { get { if (dataAdapter == null) { dataAdapter = CreateDataAdapter(); dataAdapter.DataSource = DataSource; } return dataAdapter; } }
        internal LookUpListDataAdapter Adapter => DataAdapter;
        protected virtual LookUpListDataAdapter CreateDataAdapter() => new LookUpListDataAdapter(this);
        protected virtual void OnSortColumnIndexChanged() => OnPropertiesChanged();
        internal override void OnDataSourceChanged() { if (dataAdapter != null) dataAdapter.DataSource = DataSource; base.OnDataSourceChanged(); }
        public IList DataSourceForDropDown => DataAdapter.ListSource;
        protected FormatInfo ActiveFormat => DisplayFormat;
        internal FormatInfo Format => ActiveFormat;
        protected string GetValueDisplayText(FormatInfo format, object displayValue) => (format ?? DisplayFormat).GetDisplayText(displayValue);
        internal string GetDisplayTextCore(FormatInfo format, object displayValue) => GetValueDisplayText(format, displayValue);
        protected CriteriaOperator RaisePopupFilter(CriteriaOperator searchCriteria, CriteriaOperator criteria)
        {
            var combined = CriteriaOperator.And(criteria, searchCriteria);
            var e = new PopupFilterEventArgs(combined);
            PopupFilter?.Invoke(OwnerEdit ?? (object)this, e);
            return e.Criteria;
        }
        internal CriteriaOperator RaisePopupFilterCore(CriteriaOperator searchCriteria, CriteriaOperator criteria) => RaisePopupFilter(searchCriteria, criteria);
        /// <summary>The display text of the row whose value member equals the key.</summary>
        public object GetDisplayValueByKeyValue(object keyValue)
        {
            var row = DataAdapter.GetRowByValue(keyValue);
            return row == null ? null : DataAdapter.GetFieldValue(row, DisplayMember);
        }
        internal string GetDisplayValueText(object keyValue)
        {
            if (keyValue == null || keyValue is DBNull) return string.Empty;
            var row = DataAdapter.GetRowByValue(keyValue);
            return row == null ? Convert.ToString(keyValue, CultureInfo.CurrentCulture) : GetValueDisplayText(ActiveFormat, DataAdapter.GetFieldValue(row, DisplayMember));
        }
        internal override string GetDisplayText(object value) => GetDisplayValueText(value);
        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemLookUpEdit l)
            {
                Columns.Clear(); Columns.AddRange(l.Columns.ToList());
                AutoSearchColumnIndex = l.AutoSearchColumnIndex; sortColumnIndex = l.SortColumnIndex; CascadingCriteria = l.CascadingCriteria; PopupFilter = l.PopupFilter;
            }
        }
    }
}
