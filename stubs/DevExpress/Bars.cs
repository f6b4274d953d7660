// Stands in for DevExpress WinForms (XtraBars, Alerter, Ribbon): bars, menus and alerts on plain WinForms tool strips.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }
    public enum BarItemLinkAlignment { Default, Left, Right }
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
    public class ItemClickEventArgs : EventArgs { public ItemClickEventArgs(BarItem item) => Item = item; public BarItem Item { get; } }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false) { }
        public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
        public BarItem Item { get; }
        public bool BeginGroup { get; set; }
    }
    public class LinksInfo : NotifyingCollection<LinkPersistInfo> { }

    /// <summary>A command of a bar or menu; clicking it raises ItemClick. Bindable like a control.</summary>
    public class BarItem : Component, IBindableComponent
    {
        string caption;
        bool enabled = true;
        BarItemVisibility visibility;
        ControlBindingsCollection dataBindings;
        internal event EventHandler Changed;
        public BarItem() { }
        public BarItem(BarManager manager) { Manager = manager; manager?.Items.Add(this); }
        public BarManager Manager { get; set; }
        public string Name { get; set; }
        public string Caption { get => caption; set { caption = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool Enabled { get => enabled; set { enabled = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public BarItemVisibility Visibility { get => visibility; set { visibility = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public SuperToolTip SuperTip { get; set; }
        public Image Glyph { get; set; }
        public event ItemClickEventHandler ItemClick;
        public void PerformClick() { if (enabled) ItemClick?.Invoke(this, new ItemClickEventArgs(this)); }
        public ControlBindingsCollection DataBindings => dataBindings ??= new ControlBindingsCollection(this);
        public BindingContext BindingContext { get; set; } = new BindingContext();
        internal virtual ToolStripItem CreateStripItem()
        {
            var strip = new ToolStripButton(caption, Glyph);
            strip.Click += (s, e) => PerformClick();
            return strip;
        }
        internal ToolStripItem BindStripItem()
        {
            var strip = CreateStripItem();
            void Update() { strip.Text = caption; strip.Enabled = enabled; strip.Visible = visibility != BarItemVisibility.Never; strip.ToolTipText = SuperTip?.ToText(); }
            Update();
            Changed += (s, e) => Update();
            return strip;
        }
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonItem() { }
        public BarButtonItem(BarManager manager, string caption) : base(manager) => Caption = caption;
        public BarItemLinkAlignment Alignment { get; set; }
        public BorderStyles Border { get; set; }
        internal override ToolStripItem CreateStripItem() { var strip = base.CreateStripItem(); if (Alignment == BarItemLinkAlignment.Right) strip.Alignment = ToolStripItemAlignment.Right; return strip; }
    }

    /// <summary>A bar item holding an editor made from its repository item.</summary>
    public class BarEditItem : BarItem
    {
        object editValue;
        public BarEditItem() { }
        public BarEditItem(BarManager manager, RepositoryItem edit) : base(manager) => Edit = edit;
        public RepositoryItem Edit { get; set; }
        public bool ReadOnly { get; set; }
        public object EditValue { get => editValue; set { if (Equals(editValue, value)) return; editValue = value; EditValueChanged?.Invoke(this, EventArgs.Empty); } }
        public event EventHandler EditValueChanged;
        internal override ToolStripItem CreateStripItem()
        {
            var editor = (Edit ?? new RepositoryItemTextEdit()).CreateEditor();
            editor.EditValue = editValue;
            editor.Properties.ReadOnly = ReadOnly;
            editor.EditValueChanged += (s, e) => EditValue = editor.EditValue;
            EditValueChanged += (s, e) => editor.EditValue = editValue;
            return new ToolStripControlHost(editor) { ToolTipText = Caption };
        }
    }

    /// <summary>A tool bar of a bar manager, shown as a tool strip on the manager's form.</summary>
    public class Bar
    {
        public Bar() => LinksPersistInfo.CollectionChanged += (s, e) => Manager?.Refresh();
        public Bar(BarManager manager, string name) : this() { Manager = manager; BarName = name; manager?.Bars.Add(this); }
        public string BarName { get; set; }
        public BarManager Manager { get; set; }
        public BarDockStyle DockStyle { get; set; } = BarDockStyle.Top;
        public Point FloatLocation { get; set; }
        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
        internal ToolStrip Strip { get; set; }
    }

    public class PopupMenu : Component
    {
        public PopupMenu() { }
        public PopupMenu(BarManager manager) => Manager = manager;
        public BarManager Manager { get; set; }
        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
        public event CancelEventHandler BeforePopup;
        public void ShowPopup(Point screenPoint)
        {
            var e = new CancelEventArgs();
            BeforePopup?.Invoke(this, e);
            if (e.Cancel) return;
            var menu = new ContextMenuStrip();
            foreach (var link in LinksPersistInfo)
            {
                if (link.BeginGroup && menu.Items.Count > 0) menu.Items.Add(new ToolStripSeparator());
                menu.Items.Add(link.Item.BindStripItem());
            }
            menu.Show(screenPoint);
        }
    }

    /// <summary>Holds bars and items of a form; builds a tool strip per bar when initialised.</summary>
    public class BarManager : Component, ISupportInitialize
    {
        int initCount;
        Control form;
        public BarManager() { }
        public BarManager(IContainer container) : this() => container?.Add(this);
        public Control Form { get => form; set { form = value; Refresh(); } }
        public Collection<Bar> Bars { get; } = new Collection<Bar>();
        public Collection<BarItem> Items { get; } = new Collection<BarItem>();
        public void BeginInit() => initCount++;
        public void EndInit() { if (initCount > 0) initCount--; Refresh(); }
        public void SetPopupContextMenu(Control control, PopupMenu menu)
        {
            if (control == null) return;
            control.MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) menu?.ShowPopup(Control.MousePosition); };
        }
        internal void Refresh()
        {
            if (initCount > 0 || form == null) return;
            foreach (var bar in Bars.Where(b => b.Manager == this || b.Manager == null))
            {
                if (bar.Strip == null)
                {
                    bar.Strip = bar.DockStyle == BarDockStyle.Bottom ? new StatusStrip() : new ToolStrip();
                    // A bar whose DockStyle is None or Standalone docks at the top in this stub,
                    // and FloatLocation is never read. In DevExpress a None bar floats, and a
                    // Standalone bar sits in a standalone bar dock control.
                    bar.Strip.Dock = bar.DockStyle switch { BarDockStyle.Bottom => DockStyle.Bottom, BarDockStyle.Left => DockStyle.Left, BarDockStyle.Right => DockStyle.Right, _ => DockStyle.Top };
                    form.Controls.Add(bar.Strip);
                }
                bar.Strip.Items.Clear();
                foreach (var link in bar.LinksPersistInfo)
                {
                    if (link.BeginGroup && bar.Strip.Items.Count > 0) bar.Strip.Items.Add(new ToolStripSeparator());
                    bar.Strip.Items.Add(link.Item.BindStripItem());
                }
            }
        }
    }
}

namespace DevExpress.XtraBars.Alerter
{
    public delegate void AlertFormEventHandler(object sender, AlertFormEventArgs e);
    public delegate void AlertFormClosingEventHandler(object sender, AlertFormClosingEventArgs e);
    public class AlertFormEventArgs : EventArgs { public AlertFormEventArgs(Form alertForm) => AlertForm = alertForm; public Form AlertForm { get; } }
    public class AlertFormClosingEventArgs : AlertFormEventArgs { public AlertFormClosingEventArgs(Form alertForm, CloseReason reason) : base(alertForm) => CloseReason = reason; public CloseReason CloseReason { get; } }

    /// <summary>Shows short alert windows at the lower right of the screen that close after a delay.</summary>
    public class AlertControl : Component
    {
        readonly List<Form> open = new List<Form>();
        public AlertControl() { }
        public AlertControl(IContainer container) : this() => container?.Add(this);
        /// <summary>
        /// AllowHotTrack is only stored in this stub. In DevExpress it turns hot tracking of the
        /// alert window under the mouse on or off.
        /// </summary>
        public bool AllowHotTrack { get; set; } = true;
        public int AutoFormDelay { get; set; } = 7000;
        public int FormMaxCount { get; set; }
        public event AlertFormEventHandler BeforeFormShow;
        public event AlertFormClosingEventHandler FormClosing;
        public void Show(Form owner, string caption, string text)
        {
            if (FormMaxCount > 0 && open.Count >= FormMaxCount) open[0].Close();
            var form = new DevExpress.Utils.TopFormBase { Text = caption, Size = new Size(320, 100), TopMost = true };
            form.Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, Padding = new System.Windows.Forms.Padding(8) });
            form.Controls.Add(new Label { Text = caption, Dock = DockStyle.Top, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold), Padding = new System.Windows.Forms.Padding(8, 8, 8, 0), Height = 28 });
            var area = Screen.PrimaryScreen.WorkingArea;
            // Every alert opens at this same spot, so several open alerts overlap in this stub.
            // DevExpress stacks them.
            form.Location = new Point(area.Right - form.Width - 8, area.Bottom - form.Height - 8);
            var timer = new Timer { Interval = Math.Max(1, AutoFormDelay) };
            timer.Tick += (s, e) => { timer.Stop(); form.Close(); };
            form.FormClosing += (s, e) => FormClosing?.Invoke(this, new AlertFormClosingEventArgs(form, e.CloseReason));
            form.FormClosed += (s, e) => { timer.Dispose(); open.Remove(form); form.Dispose(); };
            BeforeFormShow?.Invoke(this, new AlertFormEventArgs(form));
            open.Add(form);
            form.Show(owner);
            timer.Start();
        }
    }
}

namespace DevExpress.XtraBars.Forms
{
    public class AppMenuForm : DevExpress.Utils.TopFormBase { }
}

namespace DevExpress.XtraBars.Ribbon
{
    public class RibbonControl : Control
    {
        /// <summary>
        /// In this stub the ribbon is an empty control 24 pixels high, and ApplicationIcon is only
        /// stored. The DevExpress ribbon draws its pages, groups and items.
        /// </summary>
        public RibbonControl() { Dock = DockStyle.Top; Height = 24; }
        public Bitmap ApplicationIcon { get; set; }
    }
    /// <summary>
    /// This stub's RibbonForm is a plain XtraForm. In DevExpress a RibbonForm merges the ribbon
    /// into the window's title bar.
    /// </summary>
    public class RibbonForm : DevExpress.XtraEditors.XtraForm { }
}
