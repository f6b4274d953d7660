// Stands in for DevExpress WinForms (Utils, Data, LookAndFeel, Skins, Office units): small working replacement on plain WinForms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
    public enum FormatType { None, Numeric, DateTime, Custom }
    public enum ImageAlignToText { None, LeftTop, LeftCenter, LeftBottom, RightTop, RightCenter, RightBottom, TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight }
    public enum Trimming { Default, None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }
    public enum VertAlignment { Default, Top, Center, Bottom }
    public enum WordWrap { Default, Wrap, NoWrap }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseTextOptions { get; set; }
    }

    public class TextOptions
    {
        public Trimming Trimming { get; set; }
        public VertAlignment VAlignment { get; set; }
        public WordWrap WordWrap { get; set; }
    }

    public class AppearanceObject
    {
        Color backColor, foreColor;
        internal event EventHandler Changed;
        public Color BackColor { get => backColor; set { backColor = value; Options.UseBackColor = true; Changed?.Invoke(this, EventArgs.Empty); } }
        public Color ForeColor { get => foreColor; set { foreColor = value; Options.UseForeColor = true; Changed?.Invoke(this, EventArgs.Empty); } }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();
        internal void ApplyTo(Control control)
        {
            if (Options.UseBackColor && !backColor.IsEmpty) control.BackColor = backColor;
            if (Options.UseForeColor && !foreColor.IsEmpty) control.ForeColor = foreColor;
        }
    }

    /// <summary>Display/edit format: a format string and provider applied to a value.</summary>
    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = string.Empty;
        public IFormatProvider Format { get; set; }
        internal bool IsEmpty => FormatType == FormatType.None || (string.IsNullOrEmpty(FormatString) && Format == null);
        internal string GetDisplayText(object value)
        {
            if (value == null || value is DBNull) return string.Empty;
            if (IsEmpty) return Convert.ToString(value, CultureInfo.CurrentCulture);
            if (Format is ICustomFormatter custom) return custom.Format(FormatString, value, Format);
            var fs = string.IsNullOrEmpty(FormatString) ? "{0}" : FormatString.Contains("{") ? FormatString : "{0:" + FormatString + "}";
            return string.Format(Format ?? CultureInfo.CurrentCulture, fs, value);
        }
        internal void Assign(FormatInfo info) { FormatType = info.FormatType; FormatString = info.FormatString; Format = info.Format; }
    }

    public class ToolTipItem { public string Text { get; set; } }
    public class ToolTipTitleItem : ToolTipItem { }
    internal sealed class ToolTipSeparatorItem : ToolTipItem { }

    public class ToolTipItemCollection : Collection<ToolTipItem>
    {
        public ToolTipItem Add(string text) { var item = new ToolTipItem { Text = text }; Add(item); return item; }
        public void AddSeparator() => Add(new ToolTipSeparatorItem());
        public ToolTipTitleItem AddTitle(string text) { var item = new ToolTipTitleItem { Text = text }; Add(item); return item; }
    }

    /// <summary>A rich tooltip: title, body and footer items, shown as plain text.</summary>
    public class SuperToolTip : IDisposable
    {
        public ToolTipItemCollection Items { get; } = new ToolTipItemCollection();
        public int MaxWidth { get; set; }
        public void Dispose() => Items.Clear();
        internal string ToText() => string.Join(Environment.NewLine, Items.Select(i => i is ToolTipSeparatorItem ? "—" : i.Text).Where(t => !string.IsNullOrEmpty(t)));
    }

    public class TopFormBase : Form { public TopFormBase() { ShowInTaskbar = false; FormBorderStyle = FormBorderStyle.None; StartPosition = FormStartPosition.Manual; } }
    public class SuperToolTipWindow : TopFormBase { }
}

namespace DevExpress.Utils.Design
{
    public sealed class DXCategoryAttribute : CategoryAttribute { public DXCategoryAttribute(string category) : base(category) { } }
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SmartTagSearchNestedPropertiesAttribute : Attribute { }
}

namespace DevExpress.Utils.Drawing.Helpers
{
    /// <summary>
    /// IsCompositionEnabled decides from the OS version alone, so it reports true on any Windows
    /// 6.0 or later even where composition is switched off. DevExpress asks the desktop window
    /// manager.
    /// </summary>
    public static class NativeVista
    {
        // Desktop composition is a Windows feature; elsewhere it is off.
        public static bool IsCompositionEnabled() => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
    }
}

namespace DevExpress.Utils.Menu
{
    public class DXMenuItem : IDisposable
    {
        public DXMenuItem(string caption, EventHandler click) { Caption = caption; Click += click; }
        public string Caption { get; set; }
        public bool BeginGroup { get; set; }
        public bool Enabled { get; set; } = true;
        public event EventHandler Click;
        internal void OnClick() => Click?.Invoke(this, EventArgs.Empty);
        public void Dispose() => Click = null;
    }

    public class DXPopupMenu
    {
        public List<DXMenuItem> Items { get; } = new List<DXMenuItem>();
        public object Tag { get; set; }
        internal void Show(Control control, Point location)
        {
            var strip = new ContextMenuStrip();
            foreach (var item in Items)
            {
                if (item.BeginGroup && strip.Items.Count > 0) strip.Items.Add(new ToolStripSeparator());
                var menuItem = item;
                strip.Items.Add(new ToolStripMenuItem(item.Caption, null, (s, e) => menuItem.OnClick()) { Enabled = item.Enabled });
            }
            strip.Show(control, location);
        }
    }
}

namespace DevExpress.Utils.Serializing
{
    public enum XtraSerializationVisibility { Hidden, Visible, Content, Collection, Reference, SimpleCollection, NameCollection }
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class XtraSerializablePropertyAttribute : Attribute
    {
        public XtraSerializablePropertyAttribute(XtraSerializationVisibility visibility) => Visibility = visibility;
        public XtraSerializationVisibility Visibility { get; }
    }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }
    public enum SummaryMode { AllRows, Selection, Mixed }
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }

    public interface IDisplayNameProvider
    {
        string GetDataSourceDisplayName();
        string GetFieldDisplayName(string[] fieldAccessors);
    }

    public class DataController { public const int InvalidRow = int.MinValue + 1; }

    /// <summary>Gives row access to a list data source (a BindingSource is unwrapped to its list).</summary>
    public class ListSourceDataController : DataController
    {
        IList listSource;
        public IList ListSource { get => listSource; set { listSource = value; OnListSourceChanged(); } }
        protected virtual void OnListSourceChanged() { }
        internal static IList ToList(object dataSource) => dataSource switch
        {
            null => null,
            IList list => list,
            IListSource source => source.GetList(),
            IEnumerable items => items.Cast<object>().ToList(),
            _ => new[] { dataSource },
        };
        internal int RowCount => ListSource?.Count ?? 0;
        internal object GetRow(int index) => index >= 0 && index < RowCount ? ListSource[index] : null;
        internal PropertyDescriptor GetProperty(string name) => ListSource is ITypedList typed
            ? typed.GetItemProperties(null).Find(name, true)
            : (RowCount > 0 && ListSource[0] != null ? TypeDescriptor.GetProperties(ListSource[0]).Find(name, true) : null);
        internal object GetValue(int index, string field)
        {
            var row = GetRow(index);
            if (row == null || string.IsNullOrEmpty(field)) return row;
            var property = GetProperty(field) ?? TypeDescriptor.GetProperties(row).Find(field, true);
            return property?.GetValue(row);
        }
    }
}

namespace DevExpress.Data.Filtering
{
    public enum FunctionOperatorType { Contains, StartsWith, EndsWith }
    internal enum GroupOperatorType { And, Or }

    /// <summary>A filter condition evaluated against a row object.</summary>
    public abstract class CriteriaOperator
    {
        public static CriteriaOperator And(params CriteriaOperator[] operands) => Group(GroupOperatorType.And, operands);
        public static CriteriaOperator And(IEnumerable<CriteriaOperator> operands) => Group(GroupOperatorType.And, operands);
        public static CriteriaOperator Or(params CriteriaOperator[] operands) => Group(GroupOperatorType.Or, operands);
        public static CriteriaOperator Or(IEnumerable<CriteriaOperator> operands) => Group(GroupOperatorType.Or, operands);
        static CriteriaOperator Group(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            var list = (operands ?? Enumerable.Empty<CriteriaOperator>()).Where(o => !ReferenceEquals(o, null)).ToList();
            return list.Count == 0 ? null : list.Count == 1 ? list[0] : new GroupOperator(type, list);
        }
        internal abstract object Evaluate(object row);
        internal bool Fit(object row) => Evaluate(row) is true;
    }

    internal sealed class GroupOperator : CriteriaOperator
    {
        internal GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands) { OperatorType = type; Operands = operands.ToList(); }
        internal GroupOperatorType OperatorType { get; }
        internal IList<CriteriaOperator> Operands { get; }
        internal override object Evaluate(object row) => OperatorType == GroupOperatorType.And ? Operands.All(o => o.Fit(row)) : Operands.Any(o => o.Fit(row));
    }

    public sealed class OperandProperty : CriteriaOperator
    {
        public OperandProperty(string propertyName) => PropertyName = propertyName;
        public string PropertyName { get; }
        internal override object Evaluate(object row) => row == null ? null : TypeDescriptor.GetProperties(row).Find(PropertyName, true)?.GetValue(row);
    }

    internal sealed class OperandValue : CriteriaOperator
    {
        internal OperandValue(object value) => Value = value;
        internal object Value { get; }
        internal override object Evaluate(object row) => Value;
    }

    public sealed class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator(FunctionOperatorType type, params object[] operands)
        {
            OperatorType = type;
            Operands = operands.Select(o => o as CriteriaOperator ?? new OperandValue(o)).ToList();
        }
        public FunctionOperatorType OperatorType { get; }
        public IList<CriteriaOperator> Operands { get; }
        internal override object Evaluate(object row)
        {
            var text = Convert.ToString(Operands[0].Evaluate(row), CultureInfo.CurrentCulture) ?? string.Empty;
            var part = Convert.ToString(Operands[1].Evaluate(row), CultureInfo.CurrentCulture) ?? string.Empty;
            return OperatorType switch
            {
                FunctionOperatorType.StartsWith => text.StartsWith(part, StringComparison.CurrentCultureIgnoreCase),
                FunctionOperatorType.EndsWith => text.EndsWith(part, StringComparison.CurrentCultureIgnoreCase),
                _ => text.IndexOf(part, StringComparison.CurrentCultureIgnoreCase) >= 0,
            };
        }
    }
}

namespace DevExpress.Data.Mask
{
    /// <summary>
    /// These mask managers are empty here, and none of them parses or applies a mask, unlike the
    /// DevExpress classes.
    /// </summary>
    public class DateTimeMaskManager { }
    public class NumericMaskManager { }
    public class RegExpMaskManager { }
    public class RegularMaskManager { }
    public class SimpleMaskManager { }
    public class TimeSpanMaskManager { }
}

namespace DevExpress.Data.Mask.Internal
{
    /// <summary>Typed view of an editor's mask settings.</summary>
    public class MaskSettings<TMaskType>
    {
        internal DevExpress.XtraEditors.Mask.MaskSettings Owner { get; set; }
        protected object Get(string name) => Owner?.Get(name);
        protected void Set(string name, object value) => Owner?.Set(name, value);
        public class Numeric : MaskSettings<TMaskType>
        {
            public bool AutoHideDecimalSeparator { get => Get("autoHideDecimalSeparator") as bool? ?? true; set => Set("autoHideDecimalSeparator", value); }
            public CultureInfo Culture { get => Get("culture") as CultureInfo; set => Set("culture", value); }
            public string MaskExpression { get => Get("mask") as string; set => Set("mask", value); }
            public Type ValueType { get => Get("valueType") as Type; set => Set("valueType", value); }
        }
    }
}

namespace DevExpress.LookAndFeel
{
    public sealed class SkinStyle
    {
        public SkinStyle(string skinName) => SkinName = skinName;
        public string SkinName { get; }
        public override string ToString() => SkinName;
    }
    public class UserLookAndFeel
    {
        internal string SkinName { get; private set; } = "Default";
        public void Assign(UserLookAndFeel source) { if (source != null) SetSkinStyle(source.SkinName); }
        /// <summary>
        /// This only stores the name, which Assign copies. No skin is applied to any control,
        /// unlike DevExpress, which restyles the controls that use this look and feel.
        /// </summary>
        public void SetSkinStyle(string skinName) => SkinName = skinName;
        public void SetSkinStyle(SkinStyle skinStyle) { if (skinStyle != null) SetSkinStyle(skinStyle.SkinName); }
    }
}

namespace DevExpress.Skins
{
    public static class SkinManager
    {
        internal static bool FormSkinsEnabled { get; private set; }
        /// <summary>
        /// This only sets a flag, and forms keep their plain WinForms frames. In DevExpress, this
        /// call lets skinned forms draw their title bars and borders with the skin.
        /// </summary>
        public static void EnableFormSkins() => FormSkinsEnabled = true;
    }
}

namespace DevExpress.Office.Utils
{
    /// <summary>Unit conversions; document units are 1/300 inch.</summary>
    public static class Units
    {
        const float DocumentsPerInch = 300f;
        public static float InchesToDocumentsF(float value) => value * DocumentsPerInch;
        public static float DocumentsToPixelsF(float value, float dpi) => value * dpi / DocumentsPerInch;
        public static float PixelsToDocumentsF(float value, float dpi) => value * DocumentsPerInch / dpi;
        public static int DocumentsToPixels(int value, float dpi) => (int)Math.Round(DocumentsToPixelsF(value, dpi));
        public static RectangleF DocumentsToPixels(RectangleF rect, float dpiX, float dpiY) =>
            RectangleF.FromLTRB(DocumentsToPixelsF(rect.Left, dpiX), DocumentsToPixelsF(rect.Top, dpiY), DocumentsToPixelsF(rect.Right, dpiX), DocumentsToPixelsF(rect.Bottom, dpiY));
    }
}

