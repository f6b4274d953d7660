// Stands in for DevExpress WinForms (XtraReports, XtraPrinting, XtraRichEdit, XtraPivotGrid): a plain renderer, not the report engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.BrickExporters;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.Serialization;
using DevExpress.XtraReports.UserDesigner;

namespace DevExpress.XtraPrinting
{
    public enum BrickAlignment { None, Near, Center, Far }
    public enum TextAlignment { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }
    public enum RtfExportMode { SingleFile, SingleFilePageByPage }

    public abstract class ExportOptionsBase { }
    public class RtfExportOptions : ExportOptionsBase { public RtfExportMode ExportMode { get; set; } = RtfExportMode.SingleFilePageByPage; }

    public struct PaddingInfo
    {
        public PaddingInfo(int left, int right, int top, int bottom) { Left = left; Right = right; Top = top; Bottom = bottom; }
        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
    }

    public interface IGraphics
    {
        GraphicsUnit PageUnit { get; set; }
        void FillRectangle(Brush brush, RectangleF bounds);
        void FillRectangle(Brush brush, float x, float y, float width, float height);
        void DrawString(string text, Font font, Brush brush, PointF point, StringFormat format);
        SizeF MeasureString(string text, Font font, GraphicsUnit pageUnit);
    }

    public class GdiGraphics : IGraphics
    {
        public GdiGraphics(Graphics graphics) => Graphics = graphics;
        public Graphics Graphics { get; }
        public GraphicsUnit PageUnit { get => Graphics.PageUnit; set => Graphics.PageUnit = value; }
        public void FillRectangle(Brush brush, RectangleF bounds) => Graphics.FillRectangle(brush, bounds);
        public void FillRectangle(Brush brush, float x, float y, float width, float height) => Graphics.FillRectangle(brush, x, y, width, height);
        public void DrawString(string text, Font font, Brush brush, PointF point, StringFormat format) => Graphics.DrawString(text, font, brush, point, format);
        public SizeF MeasureString(string text, Font font, GraphicsUnit pageUnit)
        {
            var unit = Graphics.PageUnit;
            try { Graphics.PageUnit = pageUnit; return Graphics.MeasureString(text, font); } finally { Graphics.PageUnit = unit; }
        }
    }

    /// <summary>A drawn piece of a report page.</summary>
    public class VisualBrick
    {
        public Color BackColor { get; set; } = Color.Transparent;
        public Color ForeColor { get; set; } = Color.Black;
        public RectangleF Rect { get; set; }
        internal string TextValue { get; set; }
        internal Font FontValue { get; set; }
    }

    public delegate void PrintDocumentEventHandler(object sender, PrintDocumentEventArgs e);
    public class PrintDocumentEventArgs : EventArgs { public PrintDocumentEventArgs(PrintDocument printDocument) => PrintDocument = printDocument; public PrintDocument PrintDocument { get; } }

    public class PrintingSystemBase : Component
    {
        public event PrintDocumentEventHandler StartPrint;
        internal void RaiseStartPrint(PrintDocument document) => StartPrint?.Invoke(this, new PrintDocumentEventArgs(document));
    }
}

namespace DevExpress.XtraPrinting.BrickExporters
{
    /// <summary>Draws a brick; the renderer uses the exporter named after the brick type plus "Exporter".</summary>
    public abstract class BrickExporter
    {
        public VisualBrick Brick { get; internal set; }
        public abstract void Draw(IGraphics gr, RectangleF rect);
        internal static BrickExporter For(VisualBrick brick)
        {
            Type[] types;
            try { types = brick.GetType().Assembly.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
            var type = types.FirstOrDefault(t => t.Name == brick.GetType().Name + "Exporter" && typeof(BrickExporter).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null) return null;
            var exporter = (BrickExporter)Activator.CreateInstance(type, true);
            exporter.Brick = brick;
            return exporter;
        }
    }
}

namespace DevExpress.XtraPrinting.BarCode.Native
{
    public enum BarCodeSymbology { Code128 }

    /// <summary>Code 128 (code set B): the module widths of start, data, check and stop symbols as digits.</summary>
    public static class Code128Calculator
    {
        static readonly string[] patterns =
        {
            "212222","222122","222221","121223","121322","131222","122213","122312","132212","221213","221312","231212","112232","122132","122231","113222",
            "123122","123221","223211","221132","221231","213212","223112","312131","311222","321122","321221","312212","322112","322211","212123","212321",
            "232121","111323","131123","131321","112313","132113","132311","211313","231113","231311","112133","112331","132131","113123","113321","133121",
            "313121","211331","231131","213113","213311","213131","311123","311321","331121","312113","312311","332111","314111","221411","431111","111224",
            "111422","121124","121421","141122","141221","112214","112412","122114","122411","142112","142211","241211","221114","413111","241112","134111",
            "111242","121142","121241","114212","124112","124211","411212","421112","421211","212141","214121","412121","111143","111341","131141","114113",
            "114311","411113","411311","113141","114131","311141","411131","211412","211214","211232",
        };
        const int StartB = 104;
        const string Stop = "2331112";
        public static string CalculateBarcode(string text)
        {
            var result = new StringBuilder(patterns[StartB]);
            int checksum = StartB, position = 1;
            foreach (var c in text ?? string.Empty)
            {
                if (c < 32 || c > 127) throw new ArgumentException("Code 128 B encodes ASCII 32-127 only.", nameof(text));
                var value = c - 32;
                result.Append(patterns[value]);
                checksum += value * position++;
            }
            return result.Append(patterns[checksum % 103]).Append(Stop).ToString();
        }
    }
}

namespace DevExpress.XtraReports
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultBindablePropertyAttribute : Attribute { public DefaultBindablePropertyAttribute(string name) => Name = name; public string Name { get; } }
}

namespace DevExpress.XtraReports.Native.Parameters
{
    public class ParametersDataSource { }
}

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter : Component
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public object Value { get; set; }
        public bool Visible { get; set; } = true;
    }
    public class ParameterCollection : Collection<Parameter>
    {
        public Parameter this[string name] => this.FirstOrDefault(p => p.Name == name);
    }
}

namespace DevExpress.XtraReports.Serialization
{
    /// <summary>Named values of one control's layout.</summary>
    public class XRSerializer
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public void SerializeString(string name, string value) => Values[name] = value;
        public void SerializeBoolean(string name, bool value) => Values[name] = value.ToString();
        public void SerializeInteger(string name, int value) => Values[name] = value.ToString(CultureInfo.InvariantCulture);
        public void SerializeEnum(string name, object value) => Values[name] = value?.ToString();
        public string DeserializeString(string name, string defaultValue) => Values.TryGetValue(name, out var v) && v != null ? v : defaultValue;
        public bool DeserializeBoolean(string name, bool defaultValue) => Values.TryGetValue(name, out var v) && bool.TryParse(v, out var b) ? b : defaultValue;
        public int DeserializeInteger(string name, int defaultValue) => Values.TryGetValue(name, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : defaultValue;
        public object DeserializeEnum(string name, Type type, object defaultValue) => Values.TryGetValue(name, out var v) && v != null ? Enum.Parse(type, v) : defaultValue;
    }
}

namespace DevExpress.XtraReports.UserDesigner
{
    public class DesignerLoadedEventArgs : EventArgs { }
    /// <summary>Holds a report opened for design.</summary>
    public class XRDesignPanel : Control
    {
        internal DevExpress.XtraReports.UI.XtraReport Report { get; private set; }
        /// <summary>
        /// No design surface is shown. The panel only keeps the report and calls its
        /// designer-loaded handler, whereas DevExpress opens the report for editing.
        /// </summary>
        public void OpenReport(DevExpress.XtraReports.UI.XtraReport report) { Report = report; report?.RaiseDesignerLoaded(new DesignerLoadedEventArgs()); }
    }
}

namespace DevExpress.XtraReports.UI
{
    public enum ReportUnit { HundredthsOfAnInch, TenthsOfAMillimeter, Pixels }

    public class XRBinding
    {
        public XRBinding(string propertyName, object dataSource, string dataMember, string formatString = null) { PropertyName = propertyName; Assign(dataSource, dataMember); FormatString = formatString; }
        public string PropertyName { get; }
        public object DataSource { get; private set; }
        public string DataMember { get; private set; }
        public string FormatString { get; set; }
        public void Assign(object dataSource, string dataMember) { DataSource = dataSource; DataMember = dataMember; }
        /// <summary>The bound value for the current row (a property path below the data source).</summary>
        internal object GetValue(object row)
        {
            object value = row ?? (DataSource is BindingSource bs ? bs.Current : DataSource);
            foreach (var part in (DataMember ?? string.Empty).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (value == null) break;
                var property = TypeDescriptor.GetProperties(value).Find(part, true);
                if (property == null) continue;
                value = property.GetValue(value);
            }
            return value;
        }
    }

    public class XRBindingCollection : Collection<XRBinding>
    {
        public XRBinding this[string propertyName] => this.FirstOrDefault(b => b.PropertyName == propertyName);
        public XRBinding Add(string propertyName, object dataSource, string dataMember, string formatString) { var b = new XRBinding(propertyName, dataSource, dataMember, formatString); Add(b); return b; }
        public XRBinding Add(string propertyName, object dataSource, string dataMember) => Add(propertyName, dataSource, dataMember, null);
    }

    /// <summary>An element of a report: text with bindings and child controls.</summary>
    public class XRControl : Component
    {
        public XRControl() => Controls = new XRControlCollection(this);
        public string Name { get; set; }
        public virtual string Text { get; set; } = string.Empty;
        public Color BackColor { get; set; } = Color.Transparent;
        public Color ForeColor { get; set; } = Color.Black;
        public Font Font { get; set; } = new Font("Arial", 9.75f);
        public virtual TextAlignment TextAlignment { get; set; } = TextAlignment.TopLeft;
        public virtual bool WordWrap { get; set; } = true;
        public virtual string XlsxFormatString { get; set; }
        public XRBindingCollection DataBindings { get; } = new XRBindingCollection();
        public XRControlCollection Controls { get; }
        public XRControl Parent { get; internal set; }
        protected virtual VisualBrick CreateBrick(VisualBrick[] childrenBricks) => new VisualBrick();
        protected virtual void PutStateToBrick(VisualBrick brick, PrintingSystemBase ps)
        {
            brick.BackColor = BackColor; brick.ForeColor = ForeColor; brick.FontValue = Font;
            brick.TextValue = Text;
        }
        protected virtual void SerializeProperties(XRSerializer serializer)
        {
            serializer.SerializeString(nameof(Text), Text);
            serializer.SerializeEnum(nameof(TextAlignment), TextAlignment);
            serializer.SerializeBoolean(nameof(WordWrap), WordWrap);
        }
        protected virtual void DeserializeProperties(XRSerializer serializer)
        {
            Text = serializer.DeserializeString(nameof(Text), Text);
            TextAlignment = (TextAlignment)serializer.DeserializeEnum(nameof(TextAlignment), typeof(TextAlignment), TextAlignment);
            WordWrap = serializer.DeserializeBoolean(nameof(WordWrap), WordWrap);
        }
        internal void Serialize(XRSerializer s) => SerializeProperties(s);
        internal void Deserialize(XRSerializer s) => DeserializeProperties(s);
        internal IEnumerable<XRControl> AllControls() => new[] { this }.Concat(Controls.SelectMany(c => c.AllControls()));
        /// <summary>Makes the brick of this control for one data row, with bound properties applied.</summary>
        internal VisualBrick Render(object row, PrintingSystemBase ps)
        {
            var text = Text;
            // Only a binding on Text is applied. DevExpress also applies bindings to a control's
            // other bindable properties.
            var binding = DataBindings["Text"];
            if (binding != null)
            {
                var value = binding.GetValue(row);
                Text = string.IsNullOrEmpty(binding.FormatString) ? Convert.ToString(value, CultureInfo.CurrentCulture) : string.Format(CultureInfo.CurrentCulture, binding.FormatString, value);
            }
            try
            {
                var brick = CreateBrick(new VisualBrick[0]);
                PutStateToBrick(brick, ps);
                return brick;
            }
            finally { Text = text; }
        }
    }

    public class XRControlCollection : Collection<XRControl>
    {
        readonly XRControl owner;
        internal XRControlCollection(XRControl owner) => this.owner = owner;
        public void AddRange(IEnumerable<XRControl> controls) { foreach (var c in controls) Add(c); }
        protected override void InsertItem(int index, XRControl item) { item.Parent = owner; base.InsertItem(index, item); }
    }

    public class XRWatermark
    {
        public string Text { get; set; }
        public Font Font { get; set; } = new Font("Verdana", 36, FontStyle.Bold);
        public Color ForeColor { get; set; } = Color.Gray;
    }

    public class CalculatedField : Component
    {
        public string Name { get; set; }
        public object DataSource { get; set; }
        public string DataMember { get; set; }
    }
    public class CalculatedFieldCollection : Collection<CalculatedField> { }

    public class FormattingRule : Component
    {
        public string Name { get; set; }
        public object DataSource { get; set; }
        public string DataMember { get; set; }
    }

    public class XtraReportBase : XRControl
    {
        public object DataSource { get; set; }
        public string DataMember { get; set; }
        /// <summary>
        /// This is only stored: Rows is not filtered by it. DevExpress applies the filter to the
        /// data rows.
        /// </summary>
        public string FilterString { get; set; }
        /// <summary>The data rows the report repeats its controls for.</summary>
        internal IList Rows
        {
            get
            {
                object source = DataSource is BindingSource bs ? bs.List : DataSource;
                if (!string.IsNullOrEmpty(DataMember) && source is IListSource ls && ls.GetList() is ITypedList) source = ((IListSource)source).GetList();
                return DevExpress.Data.ListSourceDataController.ToList(source) ?? new object[] { null };
            }
        }
    }

    /// <summary>A report: renders its controls' texts per data row to pages, prints, previews and exports them.</summary>
    public class XtraReport : XtraReportBase
    {
        bool initialized;
        /// <summary>
        /// Parameters and CalculatedFields are only stored. No parameter values are requested in
        /// the preview and no calculated field is evaluated, unlike DevExpress.
        /// </summary>
        public ParameterCollection Parameters { get; } = new ParameterCollection();
        public CalculatedFieldCollection CalculatedFields { get; } = new CalculatedFieldCollection();
        public XRWatermark Watermark { get; } = new XRWatermark();
        public bool DrawWatermark { get; set; }
        /// <summary>
        /// PageWidth, PageHeight and ReportUnit are only stored. Printing uses the printer's
        /// margins and the preview uses a fixed sheet, while DevExpress lays pages out from these
        /// settings.
        /// </summary>
        public int PageWidth { get; set; } = 850;
        public int PageHeight { get; set; } = 1100;
        public ReportUnit ReportUnit { get; set; } = ReportUnit.HundredthsOfAnInch;
        public string PrinterName { get; set; }
        public string ScriptReferencesString { get; set; }
        public PrintingSystemBase PrintingSystem { get { EnsureInitialized(); return printingSystem; } }
        readonly PrintingSystemBase printingSystem = new PrintingSystemBase();
        void EnsureInitialized() { if (initialized) return; initialized = true; OnReportInitialize(); }
        protected virtual void OnReportInitialize() { }
        protected virtual void OnBeforePrint(PrintEventArgs e) { }
        protected virtual void OnAfterPrint(EventArgs e) { }
        protected virtual void AfterReportPrint() { }
        protected virtual void OnDesignerLoaded(DesignerLoadedEventArgs e) { }
        internal void RaiseDesignerLoaded(DesignerLoadedEventArgs e) => OnDesignerLoaded(e);
        public XRControl FindControl(string name, bool ignoreCase) =>
            AllControls().FirstOrDefault(c => string.Equals(c.Name, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
        public XtraReport CreateClone()
        {
            var clone = (XtraReport)Activator.CreateInstance(GetType());
            using (var ms = new MemoryStream()) { SaveLayout(ms); ms.Position = 0; clone.LoadLayout(ms); }
            return clone;
        }

        /// <summary>Writes each control's serialized properties as XML.</summary>
        public void SaveLayout(Stream stream)
        {
            // The file holds only the values each control serializes, in this stub's own XML. It
            // is not a DevExpress layout with the controls' definitions. LoadLayout therefore only
            // updates existing controls found by name and never creates any.
            var root = new XElement("Report");
            foreach (var control in AllControls())
            {
                var s = new XRSerializer();
                control.Serialize(s);
                root.Add(new XElement("Control", new XAttribute("Name", control.Name ?? string.Empty), s.Values.Select(kv => new XElement("Value", new XAttribute("Name", kv.Key), kv.Value ?? string.Empty))));
            }
            root.Save(stream);
        }
        public void LoadLayout(Stream stream)
        {
            var root = XElement.Load(stream);
            foreach (var element in root.Elements("Control"))
            {
                var name = (string)element.Attribute("Name");
                var control = string.IsNullOrEmpty(name) || name == Name ? this : FindControl(name, false);
                if (control == null) continue;
                var s = new XRSerializer();
                foreach (var value in element.Elements("Value")) s.Values[(string)value.Attribute("Name")] = value.Value;
                control.Deserialize(s);
            }
        }

        /// <summary>The report's lines of text: its controls per data row.</summary>
        internal List<VisualBrick> CreateDocument()
        {
            EnsureInitialized();
            var bricks = new List<VisualBrick>();
            // Bands, positions and sizes are ignored. Each non-band control gives one text line
            // per data row, stacked down the page. DevExpress places controls at their bounds
            // within bands.
            var controls = AllControls().Where(c => c != this && c.GetType().Name.IndexOf("Band", StringComparison.Ordinal) < 0).ToList();
            foreach (var row in Rows)
                foreach (var control in controls) bricks.Add(control.Render(row, printingSystem));
            return bricks;
        }
        internal List<string> CreateTextLines() => CreateDocument().Select(b => b.TextValue).Where(t => !string.IsNullOrEmpty(t)).ToList();

        internal PrintDocument CreatePrintDocument()
        {
            var document = new PagedDocument { DocumentName = Name ?? GetType().Name };
            if (!string.IsNullOrEmpty(PrinterName)) document.PrinterSettings.PrinterName = PrinterName;
            List<VisualBrick> bricks = null;
            int next = 0;
            document.BeginPrint += (s, e) => { OnBeforePrint(e); bricks = CreateDocument(); next = 0; };
            document.PrintPage += (s, e) =>
            {
                var g = new GdiGraphics(e.Graphics);
                float y = e.MarginBounds.Top;
                while (next < bricks.Count)
                {
                    var brick = bricks[next];
                    var font = brick.FontValue ?? SystemFonts.DefaultFont;
                    var height = Math.Max(brick.Rect.Height, e.Graphics.MeasureString(brick.TextValue ?? " ", font, e.MarginBounds.Width).Height);
                    if (y + height > e.MarginBounds.Bottom && y > e.MarginBounds.Top) break;
                    var rect = new RectangleF(e.MarginBounds.Left, y, brick.Rect.Width > 0 ? brick.Rect.Width : e.MarginBounds.Width, height);
                    var exporter = BrickExporter.For(brick);
                    if (exporter != null) exporter.Draw(g, rect);
                    else using (var brush = new SolidBrush(brick.ForeColor)) e.Graphics.DrawString(brick.TextValue ?? string.Empty, font, brush, rect);
                    y += height;
                    next++;
                }
                if (DrawWatermark && !string.IsNullOrEmpty(Watermark.Text))
                    using (var brush = new SolidBrush(Color.FromArgb(96, Watermark.ForeColor)))
                    {
                        var state = e.Graphics.Save();
                        e.Graphics.TranslateTransform(e.PageBounds.Width / 2f, e.PageBounds.Height / 2f);
                        e.Graphics.RotateTransform(-45);
                        var size = e.Graphics.MeasureString(Watermark.Text, Watermark.Font);
                        e.Graphics.DrawString(Watermark.Text, Watermark.Font, brush, -size.Width / 2, -size.Height / 2);
                        e.Graphics.Restore(state);
                    }
                e.HasMorePages = next < bricks.Count;
            };
            document.EndPrint += (s, e) => { OnAfterPrint(EventArgs.Empty); AfterReportPrint(); };
            return document;
        }

        static string RtfEscape(string text)
        {
            var sb = new StringBuilder();
            foreach (var c in text)
                sb.Append(c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? "\\u" + (short)c + "?" : c.ToString());
            return sb.ToString();
        }
        static void Write(object destination, Action<Stream> write)
        {
            if (destination is Stream stream) { write(stream); stream.Flush(); return; }
            using (var file = File.Create((string)destination)) write(file);
        }
        static void WriteText(object destination, string text, Encoding encoding) => Write(destination, s => { var bytes = encoding.GetBytes(text); s.Write(bytes, 0, bytes.Length); });

        /// <summary>
        /// The options, including RtfExportMode, are ignored here. One RTF holding only the text
        /// lines is written, without the report's layout that DevExpress exports.
        /// </summary>
        public void ExportToRtf(Stream stream, ExportOptionsBase options = null) => ExportRtf(stream);
        public void ExportToRtf(string path, ExportOptionsBase options = null) => ExportRtf(path);
        void ExportRtf(object destination) =>
            WriteText(destination, "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\\f0\\fs20 " + string.Concat(CreateTextLines().Select(l => RtfEscape(l) + "\\par ")) + "}", Encoding.ASCII);
        public void ExportToTxt(string path, ExportOptionsBase options = null) => WriteText(path, string.Join(Environment.NewLine, CreateTextLines()), Encoding.UTF8);
        public void ExportToTxt(Stream stream, ExportOptionsBase options = null) => WriteText(stream, string.Join(Environment.NewLine, CreateTextLines()), Encoding.UTF8);
        /// <summary>
        /// Each text line becomes one quoted field on its own line. DevExpress writes a row's cells
        /// as separate fields split by a separator.
        /// </summary>
        public void ExportToCsv(string path, ExportOptionsBase options = null) => ExportToCsvCore(path);
        public void ExportToCsv(Stream stream, ExportOptionsBase options = null) => ExportToCsvCore(stream);
        void ExportToCsvCore(object destination) => WriteText(destination, string.Join(Environment.NewLine, CreateTextLines().Select(l => "\"" + l.Replace("\"", "\"\"") + "\"")), Encoding.UTF8);
        public void ExportToHtml(string path, ExportOptionsBase options = null) => ExportHtml(path);
        public void ExportToHtml(Stream stream, ExportOptionsBase options = null) => ExportHtml(stream);
        void ExportHtml(object destination) => WriteText(destination, "<html><body>" + string.Concat(CreateTextLines().Select(l => "<p>" + SecurityElement.Escape(l) + "</p>")) + "</body></html>", Encoding.UTF8);
        public void ExportToPdf(string path, ExportOptionsBase options = null) => ExportPdf(path);
        public void ExportToPdf(Stream stream, ExportOptionsBase options = null) => ExportPdf(stream);
        /// <summary>Writes a one-page PDF with the report's text lines.</summary>
        void ExportPdf(object destination)
        {
            // Only one page of fixed size is written, so lines beyond its bottom fall outside the
            // page. DevExpress exports every page of the document.
            var content = new StringBuilder("BT /F1 10 Tf 50 800 Td 12 TL ");
            foreach (var line in CreateTextLines()) content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T* ");
            content.Append("ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {content.Length} >>\nstream\n{content}\nendstream", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++) { offsets.Add(pdf.Length); pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n"); }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) pdf.Append($"{o:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF");
            WriteText(destination, pdf.ToString(), Encoding.GetEncoding(1252));
        }
    }

    /// <summary>Prints a report or shows its print preview.</summary>
    public class ReportPrintTool : IDisposable
    {
        readonly XtraReport report;
        public ReportPrintTool(XtraReport report) : this(report, true) { }
        /// <summary>
        /// createDocument is ignored. The document is built each time Print or ShowPreviewDialog
        /// runs.
        /// </summary>
        public ReportPrintTool(XtraReport report, bool createDocument) => this.report = report;
        PrintDocument Prepare()
        {
            var document = report.CreatePrintDocument();
            report.PrintingSystem.RaiseStartPrint(document);
            return document;
        }
        public void Print() { using (var document = Prepare()) { if (!document.PrinterSettings.IsValid) throw new InvalidPrinterException(document.PrinterSettings); document.Print(); } }
        /// <summary>Shows the pages, drawn on bitmaps, in a window; no printer is needed.</summary>
        public void ShowPreviewDialog()
        {
            // Bare page images are shown, with no toolbar for printing, exporting or zooming,
            // which the DevExpress preview window offers.
            using (var document = Prepare())
            using (var form = new Form { Text = document.DocumentName, Size = new Size(700, 700), StartPosition = FormStartPosition.CenterScreen, ShowInTaskbar = false })
            {
                var pages = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = SystemColors.AppWorkspace };
                foreach (var page in ((PagedDocument)document).DrawPages()) pages.Controls.Add(new PictureBox { Image = page, SizeMode = PictureBoxSizeMode.AutoSize, Margin = new Padding(12) });
                form.Controls.Add(pages);
                form.ShowDialog();
            }
        }
        public void Dispose() { }
    }

    /// <summary>A print document that also draws its pages on bitmaps of an A4 sheet (hundredths of an inch, one-inch margins) without a printer.</summary>
    internal class PagedDocument : PrintDocument
    {
        internal List<Image> DrawPages()
        {
            var pages = new List<Image>();
            OnBeginPrint(new PrintEventArgs());
            PrintPageEventArgs e;
            do
            {
                var page = new Bitmap(827, 1169);
                using (var g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    OnPrintPage(e = new PrintPageEventArgs(g, new Rectangle(100, 100, 627, 969), new Rectangle(0, 0, 827, 1169), null));
                }
                pages.Add(page);
            } while (e.HasMorePages);
            return pages;
        }
    }
}

namespace DevExpress.XtraRichEdit
{
    public enum DocumentFormat { Undefined, PlainText, Rtf, Html, OpenXml, Doc }

    /// <summary>A text document without a view: loads plain or RTF text and saves it as text, RTF or a minimal Word package.</summary>
    public class RichEditDocumentServer : IDisposable
    {
        public API.Native.Document Document { get; } = new API.Native.Document();
        public float DpiX { get; } = 96f;
        public float DpiY { get; } = 96f;
        public void LoadDocument(Stream stream, DocumentFormat format)
        {
            // Every format except Rtf is read as plain text, so OpenXml, Doc and Html content is
            // not parsed, unlike DevExpress.
            var text = new StreamReader(stream, Encoding.Default).ReadToEnd();
            Document.Body.Paragraphs.Clear();
            Document.Body.Paragraphs.AddRange((format == DocumentFormat.Rtf ? RtfToText(text) : text).Replace("\r\n", "\n").Split('\n'));
        }
        public void LoadDocument(string fileName, DocumentFormat format) { using (var s = File.OpenRead(fileName)) LoadDocument(s, format); }
        public void SaveDocument(string fileName, DocumentFormat format) { using (var s = File.Create(fileName)) SaveDocument(s, format); }
        public void SaveDocument(Stream stream, DocumentFormat format)
        {
            if (format != DocumentFormat.OpenXml)
            {
                // Html and Doc, like PlainText, are written here as plain text lines, not in those
                // formats as DevExpress writes them.
                var text = format == DocumentFormat.Rtf ? "{\\rtf1\\ansi " + string.Concat(Document.Body.Paragraphs.Select(p => p.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}") + "\\par ")) + "}" : string.Join(Environment.NewLine, Document.Body.Paragraphs);
                var bytes = Encoding.UTF8.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
                return;
            }
            var buffer = new MemoryStream();
            using (var package = Package.Open(buffer, FileMode.Create))
            {
                const string w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
                const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
                XNamespace ns = w;
                XElement Paragraph(string text) => new XElement(ns + "p", new XElement(ns + "r", new XElement(ns + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), text)));
                var main = package.CreatePart(new Uri("/word/document.xml", UriKind.Relative), "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml");
                package.CreateRelationship(main.Uri, TargetMode.Internal, rel + "/officeDocument");
                var header = Document.Sections[0].Header;
                var sectionProperties = new XElement(ns + "sectPr");
                if (header.Paragraphs.Count > 0)
                {
                    var headerPart = package.CreatePart(new Uri("/word/header1.xml", UriKind.Relative), "application/vnd.openxmlformats-officedocument.wordprocessingml.header+xml");
                    var relation = main.CreateRelationship(new Uri("header1.xml", UriKind.Relative), TargetMode.Internal, rel + "/header");
                    using (var s = headerPart.GetStream()) new XDocument(new XElement(ns + "hdr", new XAttribute(XNamespace.Xmlns + "w", w), header.Paragraphs.Select(Paragraph))).Save(s);
                    sectionProperties.Add(new XElement(ns + "headerReference", new XAttribute(ns + "type", "default"), new XAttribute(XName.Get("id", rel), relation.Id)));
                }
                using (var s = main.GetStream())
                    new XDocument(new XElement(ns + "document", new XAttribute(XNamespace.Xmlns + "w", w), new XAttribute(XNamespace.Xmlns + "r", rel),
                        new XElement(ns + "body", Document.Body.Paragraphs.Select(Paragraph), sectionProperties))).Save(s);
            }
            buffer.WriteTo(stream);
        }
        /// <summary>The text of RTF: paragraphs by \par, escapes resolved, control words and destinations dropped.</summary>
        static string RtfToText(string rtf)
        {
            var sb = new StringBuilder();
            int depth = 0, skipDepth = int.MaxValue;
            for (int i = 0; i < rtf.Length; i++)
            {
                var c = rtf[i];
                if (c == '{') { depth++; if (i + 2 < rtf.Length && rtf[i + 1] == '\\' && (rtf[i + 2] == '*' || rtf.Substring(i + 2).StartsWith("fonttbl") || rtf.Substring(i + 2).StartsWith("colortbl"))) skipDepth = Math.Min(skipDepth, depth); continue; }
                if (c == '}') { if (depth-- == skipDepth) skipDepth = int.MaxValue; continue; }
                if (c == '\\' && i + 1 < rtf.Length)
                {
                    var n = rtf[i + 1];
                    if (n == '\\' || n == '{' || n == '}') { if (depth < skipDepth) sb.Append(n); i++; continue; }
                    if (n == '\'') { if (depth < skipDepth) sb.Append(Encoding.Default.GetString(new[] { Convert.ToByte(rtf.Substring(i + 2, 2), 16) })); i += 3; continue; }
                    int j = i + 1;
                    while (j < rtf.Length && char.IsLetter(rtf[j])) j++;
                    var word = rtf.Substring(i + 1, j - i - 1);
                    int k = j;
                    while (k < rtf.Length && (char.IsDigit(rtf[k]) || rtf[k] == '-')) k++;
                    var arg = rtf.Substring(j, k - j);
                    if (k < rtf.Length && rtf[k] == ' ') k++;
                    if (depth < skipDepth)
                    {
                        if (word == "par" || word == "line") sb.Append('\n');
                        else if (word == "tab") sb.Append('\t');
                        else if (word == "u" && int.TryParse(arg, out var code)) { sb.Append((char)code); if (k < rtf.Length && rtf[k] == '?') k++; }
                    }
                    i = k - 1;
                    continue;
                }
                if (depth < skipDepth && c != '\r' && c != '\n') sb.Append(c);
            }
            return sb.ToString().TrimEnd('\n');
        }
        public void Dispose() { }
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    public enum TextBoxSizeRule { Auto, Exact, AtLeast }
    public class DocumentPosition { internal DocumentPosition(int offset) => Offset = offset; public int Offset { get; } }
    public class DocumentRange { internal DocumentRange(SubDocument document) => Document = document; internal SubDocument Document { get; } public DocumentPosition Start => new DocumentPosition(0); }

    public class CharacterProperties
    {
        public bool? Bold { get; set; }
        public string FontName { get; set; }
        public float? FontSize { get; set; }
        public Color? ForeColor { get; set; }
    }

    /// <summary>A part of a document: paragraphs of text and floating shapes.</summary>
    public class SubDocument
    {
        public SubDocument() => Shapes = new ShapeCollection(this);
        internal List<string> Paragraphs { get; } = new List<string>();
        public DocumentRange Range => new DocumentRange(this);
        public ShapeCollection Shapes { get; }
        public DocumentRange AppendText(string text) { Paragraphs.Add(text ?? string.Empty); return Range; }
        /// <summary>
        /// This returns a new object that EndUpdateCharacters ignores. Character formatting
        /// therefore never reaches the document, unlike DevExpress.
        /// </summary>
        public CharacterProperties BeginUpdateCharacters(DocumentRange range) => new CharacterProperties();
        public void EndUpdateCharacters(CharacterProperties properties) { }
    }

    public class TextBox { public SubDocument Document { get; } = new SubDocument(); public TextBoxSizeRule HeightRule { get; set; } }
    public class ShapeFormat { public TextBox TextBox { get; } = new TextBox(); }
    public class Shape
    {
        public ShapeFormat ShapeFormat { get; } = new ShapeFormat();
        public PointF Offset { get; set; }
        public SizeF Size { get; set; }
        public float RotationAngle { get; set; }
    }
    public class ShapeCollection : IEnumerable<Shape>
    {
        readonly List<Shape> shapes = new List<Shape>();
        internal ShapeCollection(SubDocument owner) { }
        /// <summary>
        /// The position is ignored, and a shape's Offset, Size and RotationAngle are never used.
        /// Only the text box's paragraphs reach the header, via EndUpdateHeader.
        /// </summary>
        public Shape InsertTextBox(DocumentPosition position) { var shape = new Shape(); shapes.Add(shape); return shape; }
        public IEnumerator<Shape> GetEnumerator() => shapes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SectionPage { public float Width { get; set; } = 2550f; public float Height { get; set; } = 3300f; }
    public class Section
    {
        internal SubDocument Header { get; } = new SubDocument();
        public SectionPage Page { get; } = new SectionPage();
        public SubDocument BeginUpdateHeader() => Header;
        public void EndUpdateHeader(SubDocument header) { foreach (var shape in header.Shapes) header.Paragraphs.AddRange(shape.ShapeFormat.TextBox.Document.Paragraphs); }
    }
    public class Document
    {
        internal SubDocument Body { get; } = new SubDocument();
        public List<Section> Sections { get; } = new List<Section> { new Section() };
    }
}

namespace DevExpress.XtraRichEdit.API.Native.Implementation { internal static class NativeImplementation { } }

namespace DevExpress.XtraPivotGrid
{
    /// <summary>A pivot grid; its layout (size and dock) is saved to and restored from a stream.</summary>
    public class PivotGridControl : Control
    {
        /// <summary>
        /// Only size and dock are written. DevExpress saves the grid's field layout, which this
        /// stub does not have.
        /// </summary>
        public void SaveLayoutToStream(Stream stream)
        {
            var writer = new BinaryWriter(stream);
            writer.Write(Width); writer.Write(Height); writer.Write((int)Dock);
            writer.Flush();
        }
        public void RestoreLayoutFromStream(Stream stream)
        {
            var reader = new BinaryReader(stream);
            Size = new Size(reader.ReadInt32(), reader.ReadInt32());
            Dock = (DockStyle)reader.ReadInt32();
        }
    }
}
