// Stands in for DevExpress WinForms (XtraLayout, XtraTab, XtraNavBar): layout items, tabs and a navigation bar on plain WinForms.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout.Utils
{
    public enum LayoutVisibility { Always, Never, OnlyInCustomization, OnlyInRuntime }
    public struct Padding
    {
        public Padding(int all) : this(all, all, all, all) { }
        public Padding(int left, int right, int top, int bottom) { Left = left; Right = right; Top = top; Bottom = bottom; }
        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
    }
}

namespace DevExpress.XtraLayout
{
    public enum MoveFocusDirection { AcrossThenDown, DownThenAcross }
    public enum SizeConstraintsType { Default, SupportHorzAlignment, Custom }

    public class LayoutAppearance { public AppearanceObject DisabledLayoutItem { get; } = new AppearanceObject(); }
    public class OptionsCustomizationForm { public Rectangle DesignTimeCustomizationFormPositionAndSize { get; set; } }
    /// <summary>
    /// EnableAutoTabOrder and MoveFocusDirection are only stored. DevExpress uses them to order
    /// focus through the item controls; here the controls keep their own tab order.
    /// </summary>
    public class OptionsFocus { public bool EnableAutoTabOrder { get; set; } = true; public MoveFocusDirection MoveFocusDirection { get; set; } }

    /// <summary>An item of a layout: a rectangle in its group, with an optional caption.</summary>
    public class BaseLayoutItem : Component, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
        Point location;
        Size size;
        string text;
        bool textVisible = true;
        LayoutVisibility visibility;
        public string Name { get; set; }
        public string Text { get => text; set { text = value; Changed(); } }
        public bool TextVisible { get => textVisible; set { textVisible = value; Changed(); } }
        public Size TextSize { get; set; }
        public Point Location { get => location; set { location = value; Changed(); } }
        public Size Size { get => size; set { size = value; Changed(); } }
        public int Height { get => size.Height; set => Size = new Size(size.Width, value); }
        public int Width { get => size.Width; set => Size = new Size(value, size.Height); }
        public Size MinSize { get; set; }
        public Size MaxSize { get; set; }
        /// <summary>
        /// MinSize, MaxSize and SizeConstraintsType are only stored. With Custom constraints
        /// DevExpress keeps items within these sizes; here nothing reads them.
        /// </summary>
        public SizeConstraintsType SizeConstraintsType { get; set; }
        public Utils.Padding Padding { get; set; } = new Utils.Padding(2);
        public bool AllowHotTrack { get; set; }
        public bool ShowInCustomizationForm { get; set; } = true;
        public AppearanceObject AppearanceItemCaption { get; } = new AppearanceObject();
        public LayoutVisibility Visibility { get => visibility; set { visibility = value; Changed(); } }
        public LayoutGroup Parent { get; internal set; }
        internal bool IsVisible => visibility == LayoutVisibility.Always || visibility == LayoutVisibility.OnlyInRuntime;
        internal LayoutControl Owner => this is LayoutControlGroup g && g.OwnerControl != null ? g.OwnerControl : Parent?.Owner;
        internal void Changed() => Owner?.PerformLayout();
        internal Point ScreenOffset => Parent == null ? Point.Empty : new Point(Parent.ScreenOffset.X + Parent.Location.X, Parent.ScreenOffset.Y + Parent.Location.Y);
        internal bool ShowsText => TextVisible && !string.IsNullOrEmpty(Text) && !(this is LayoutGroup) && !(this is EmptySpaceItem);
        internal int TextWidth => ShowsText ? (TextSize.Width > 0 ? TextSize.Width : TextRenderer.MeasureText(Text, SystemFonts.DefaultFont).Width) + 5 : 0;
        internal virtual void Arrange(Point offset, bool visible) { }
    }

    public class EmptySpaceItem : BaseLayoutItem { public EmptySpaceItem() => TextVisible = false; }
    public class SimpleLabelItem : BaseLayoutItem { public Image Image { get; set; } }

    public class LayoutControlItem : BaseLayoutItem
    {
        Control control;
        public Control Control { get => control; set { control = value; Changed(); } }
        internal override void Arrange(Point offset, bool visible)
        {
            if (control == null) return;
            control.Visible = visible && IsVisible;
            var p = Padding;
            int x = offset.X + Location.X + p.Left + TextWidth, y = offset.Y + Location.Y + p.Top;
            control.Bounds = new Rectangle(x, y, Math.Max(0, Size.Width - p.Left - p.Right - TextWidth), Math.Max(0, Size.Height - p.Top - p.Bottom));
        }
    }

    public class LayoutGroupItemCollection : Collection<BaseLayoutItem>
    {
        readonly LayoutGroup owner;
        internal LayoutGroupItemCollection(LayoutGroup owner) => this.owner = owner;
        public void AddRange(IEnumerable<BaseLayoutItem> items) { foreach (var i in items) Add(i); }
        protected override void InsertItem(int index, BaseLayoutItem item) { item.Parent = owner; base.InsertItem(index, item); owner.Changed(); }
        protected override void RemoveItem(int index) { this[index].Parent = null; base.RemoveItem(index); owner.Changed(); }
    }

    public class LayoutGroup : BaseLayoutItem
    {
        public LayoutGroup() => Items = new LayoutGroupItemCollection(this);
        public LayoutGroupItemCollection Items { get; }
        /// <summary>
        /// This is only stored. The stub draws no group border or group caption, which DevExpress
        /// draws when this is true.
        /// </summary>
        public bool GroupBordersVisible { get; set; } = true;
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        public bool PageEnabled { get; set; } = true;
        public void Remove(BaseLayoutItem item) { if (item != null) Items.Remove(item); }
        internal override void Arrange(Point offset, bool visible)
        {
            var inner = Parent == null ? offset : new Point(offset.X + Location.X, offset.Y + Location.Y);
            foreach (var item in Items) item.Arrange(inner, visible && IsVisible);
        }
    }

    public class LayoutControlGroup : LayoutGroup { internal LayoutControl OwnerControl { get; set; } }

    public class TabbedControlGroup : LayoutGroup
    {
        LayoutControlGroup selected;
        public Collection<LayoutControlGroup> TabPages { get; } = new Collection<LayoutControlGroup>();
        public LayoutControlGroup SelectedTabPage
        {
            get => selected ?? TabPages.FirstOrDefault();
            set { selected = value; Changed(); }
        }
        /// <summary>
        /// No tab headers are drawn, so only SelectedTabPage shows and a user cannot switch pages.
        /// DevExpress draws a header for each page.
        /// </summary>
        internal override void Arrange(Point offset, bool visible)
        {
            var inner = new Point(offset.X + Location.X, offset.Y + Location.Y);
            foreach (var page in TabPages) { page.Parent ??= this; page.Arrange(inner, visible && IsVisible && page == SelectedTabPage); }
        }
    }

    /// <summary>Places the controls of its items at the items' positions and paints their captions.</summary>
    public class LayoutControl : Control, ISupportInitialize
    {
        LayoutControlGroup root;
        public LayoutControl() { SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true); Root = new LayoutControlGroup { GroupBordersVisible = false }; }
        /// <summary>
        /// This is ignored: no customization form or menu is offered, unlike DevExpress when this
        /// is true.
        /// </summary>
        public bool AllowCustomization { get; set; } = true;
        public LayoutAppearance Appearance { get; } = new LayoutAppearance();
        public OptionsCustomizationForm OptionsCustomizationForm { get; } = new OptionsCustomizationForm();
        public OptionsFocus OptionsFocus { get; } = new OptionsFocus();
        public LayoutControlGroup Root { get => root; set { if (root != null) root.OwnerControl = null; root = value; if (value != null) value.OwnerControl = this; PerformLayout(); } }
        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout(true);
        /// <summary>
        /// Items keep the Location and Size they are given. Unlike DevExpress, nothing recomputes
        /// them when the control is resized.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e) { base.OnLayout(e); root?.Arrange(Point.Empty, true); Invalidate(); }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (root != null) PaintCaptions(e.Graphics, root, Point.Empty, true);
        }
        void PaintCaptions(Graphics g, LayoutGroup group, Point offset, bool visible)
        {
            if (!visible || !group.IsVisible) return;
            var inner = group.Parent == null ? offset : new Point(offset.X + group.Location.X, offset.Y + group.Location.Y);
            var items = group is TabbedControlGroup tabs ? tabs.TabPages.Where(p => p == tabs.SelectedTabPage).Cast<BaseLayoutItem>() : group.Items;
            foreach (var item in items)
            {
                if (item is LayoutGroup child) { PaintCaptions(g, child, inner, true); continue; }
                if (item is SimpleLabelItem { Image: { } image } && item.IsVisible) g.DrawImage(image, inner.X + item.Location.X + item.Padding.Left, inner.Y + item.Location.Y + item.Padding.Top, image.Width, image.Height);
                if (!item.IsVisible || !item.ShowsText) continue;
                var rect = new Rectangle(inner.X + item.Location.X + item.Padding.Left, inner.Y + item.Location.Y + item.Padding.Top, item.TextWidth, item.Size.Height - item.Padding.Top - item.Padding.Bottom);
                var enabled = (item as LayoutControlItem)?.Control?.Enabled ?? true;
                var color = item.AppearanceItemCaption.Options.UseForeColor ? item.AppearanceItemCaption.ForeColor : !enabled && Appearance.DisabledLayoutItem.Options.UseForeColor ? Appearance.DisabledLayoutItem.ForeColor : ForeColor;
                var v = item.AppearanceItemCaption.TextOptions.VAlignment;
                TextRenderer.DrawText(g, item.Text, Font, rect, color, TextFormatFlags.SingleLine | (v == VertAlignment.Top ? TextFormatFlags.Top : v == VertAlignment.Bottom ? TextFormatFlags.Bottom : TextFormatFlags.VerticalCenter));
            }
        }
    }
}

namespace DevExpress.XtraTab
{
    public class XtraTabPage : TabPage
    {
        public bool PageEnabled { get => Enabled; set => Enabled = value; }
    }
    public class XtraTabControl : TabControl
    {
        public XtraTabPage SelectedTabPage { get => SelectedTab as XtraTabPage; set => SelectedTab = value; }
        protected override void OnSelecting(TabControlCancelEventArgs e) { if (e.TabPage is XtraTabPage page && !page.PageEnabled) e.Cancel = true; base.OnSelecting(e); }
    }
}

namespace DevExpress.XtraNavBar
{
    public delegate void NavBarLinkEventHandler(object sender, NavBarLinkEventArgs e);
    public class NavBarLinkEventArgs : EventArgs { public NavBarLinkEventArgs(NavBarItemLink link) => Link = link; public NavBarItemLink Link { get; } }

    public class NavBarItemLink
    {
        internal NavBarItemLink(NavBarItem item) => Item = item;
        public NavBarItem Item { get; }
        public void PerformClick() => Item.RaiseLinkClicked(this);
    }

    public class NavBarItem : Component
    {
        public NavBarItem() => Links.Add(new NavBarItemLink(this));
        public NavBarItem(string caption) : this() => Caption = caption;
        public string Caption { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public Image SmallImage { get; set; }
        public List<NavBarItemLink> Links { get; } = new List<NavBarItemLink>();
        public event NavBarLinkEventHandler LinkClicked;
        internal void RaiseLinkClicked(NavBarItemLink link) { if (Enabled) LinkClicked?.Invoke(this, new NavBarLinkEventArgs(link)); }
    }

    /// <summary>A vertical list of navigation links.</summary>
    public class NavBarControl : Control
    {
        readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
        /// <summary>
        /// Only changes to Items rebuild the links, so a later change to an item's Caption, Enabled
        /// or Visible does not show. Items are also listed flat, without the groups DevExpress
        /// shows them in.
        /// </summary>
        public NavBarControl() { Controls.Add(panel); Items.CollectionChanged += (s, e) => Rebuild(); }
        public DevExpress.XtraEditors.Controls.NotifyingCollection<NavBarItem> Items { get; } = new DevExpress.XtraEditors.Controls.NotifyingCollection<NavBarItem>();
        void Rebuild()
        {
            panel.Controls.Clear();
            foreach (var item in Items.Where(i => i.Visible))
            {
                var link = new LinkLabel { Text = item.Caption, AutoSize = true, Tag = item, Enabled = item.Enabled };
                link.LinkClicked += (s, e) => ((NavBarItem)((Control)s).Tag).Links.FirstOrDefault()?.PerformClick();
                panel.Controls.Add(link);
            }
        }
    }
}
