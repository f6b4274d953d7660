using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using Jaltalia.Configuration;
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using Jaltalia.Io;
using Jaltalia.Printing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.API.Native.Implementation;
using DevExpress.Office;
using SDoc = DevExpress.XtraRichEdit.API.Native.Document;
using SDocument = DevExpress.XtraRichEdit.API.Native.SubDocument;
using SSection = DevExpress.XtraRichEdit.API.Native.Section;
using TextBox = DevExpress.XtraRichEdit.API.Native.TextBox;

namespace Jaltalia.Windows.Forms
{
    public static class XtraReportExtensions
    {
        #region Properties

        /// <summary>
        /// Millimeter factors to convert report <see cref="ReportUnit"/> into millimeter
        /// </summary>
        private static readonly Dictionary<ReportUnit, double> millimeterFactors =
            new Dictionary<ReportUnit, double>
            {
                {ReportUnit.HundredthsOfAnInch, 0.254},
                {ReportUnit.TenthsOfAMillimeter, 1 / 10d},
                {ReportUnit.Pixels, 0.26458333333333334}
            };

        /// <summary>
        /// Indicator whether application is running in live environment
        /// </summary>
        private static bool? isLiveEnvironment;

        /// <summary>
        /// Gets whether application is running in live environment
        /// </summary>
        private static bool IsLiveEnvironment
        {
            get
            {
                // Cached after the first read: once set, neither the connection's system kind nor
                // the "hideTestWatermark" setting is consulted again, so later changes to either
                // take effect only after a restart.
                isLiveEnvironment =
                    isLiveEnvironment
                    ?? JaltaliaConnection.SystemKind == SystemKind.Live
                    || ConfigurationHelper.Get<int>("hideTestWatermark", 0) == 1;

                // Never null here because the assignment above always yields a bool when the field
                // was unset.
                return isLiveEnvironment.Value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Exports given <see cref="XtraReport"/> to the specified file using given <see cref="ReportExportFormat"/> and <see cref="ExportOptionsBase"/>
        /// </summary>
        /// <param name="report"><see cref="XtraReport"/> to export</param>
        /// <param name="exportFormat"><see cref="ReportExportFormat"/> to export <paramref name="report"/></param>
        /// <param name="filename">Filename to export the report</param>
        /// <param name="exportOptions">Optional <see cref="ExportOptionsBase"/></param>
        public static void Export(this XtraReport report, ReportExportFormat exportFormat, string filename, ExportOptionsBase exportOptions)
        {
            if (report == null)
            {
                throw new ArgumentNullException(nameof(report));
            }
            else if (filename.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(filename));
            }

            ExportCore(report, exportFormat, filename, exportOptions);
        }

        /// <summary>
        /// Exports given <see cref="XtraReport"/> to the specified stream using given <see cref="ReportExportFormat"/> and <see cref="ExportOptionsBase"/>
        /// </summary>
        /// <param name="report"><see cref="XtraReport"/> to export</param>
        /// <param name="exportFormat"><see cref="ReportExportFormat"/> to export <paramref name="report"/></param>
        /// <param name="stream">Stream to export the report</param>
        /// <param name="exportOptions">Optional <see cref="ExportOptionsBase"/></param>
        public static void Export(this XtraReport report, ReportExportFormat exportFormat, Stream stream, ExportOptionsBase exportOptions)
        {
            if (report == null)
            {
                throw new ArgumentNullException(nameof(report));
            }
            else if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            ExportCore(report, exportFormat, stream, exportOptions);
        }

        /// <summary>
        /// Calculates width of the given <see cref="XtraReport"/> in millimeters
        /// </summary>
        /// <param name="report"><see cref="XtraReport"/> to get width in millimeters for</param>
        /// <returns>Width of the given report in millimeters</returns>
        public static int PageWidthInMillimeters(this XtraReport report)
        {
            if (report == null)
            {
                throw new ArgumentNullException(nameof(report));
            }

            // Throws KeyNotFoundException for any ReportUnit not in the factor table. Truncates
            // toward zero, for example 850 hundredths of an inch times 0.254 gives 215.9, returned
            // as 215.
            return (int)(report.PageWidth * millimeterFactors[report.ReportUnit]);
        }

        /// <summary>
        /// Calculates height of the given <see cref="XtraReport"/> in millimeters
        /// </summary>
        /// <param name="report"><see cref="XtraReport"/> to get height in millimeters for</param>
        /// <returns>Height of the given report in millimeters</returns>
        public static int PageHeightInMillimeters(this XtraReport report)
        {
            if (report == null)
            {
                throw new ArgumentNullException(nameof(report));
            }

            return (int)(report.PageHeight * millimeterFactors[report.ReportUnit]);
        }

        /// <summary>
        /// Sets watermark "TEST" for given <see cref="XtraReport"/> if environment is not live and report size is big enough
        /// </summary>
        /// <param name="report"><see cref="XtraReport"/> to set watermark for</param>
        public static void SetWatermark(this XtraReport report)
        {
            if (report == null)
            {
                throw new ArgumentNullException(nameof(report));
            }

            // Cleared first so that a report exported earlier with a watermark loses it when the
            // environment or size no longer calls for one.
            report.Watermark.Text = null;
            report.DrawWatermark = false;

            #region Check environment
            if (IsLiveEnvironment)
            {
                return;
            }
            #endregion

            #region Check report size

            // Pages narrower or shorter than 100 mm get no watermark, so a 36 pt diagonal text
            // does not cover small labels or slips.
            if (report.PageWidthInMillimeters() < 100
                || report.PageHeightInMillimeters() < 100)
            {
                return;
            }
            #endregion

            report.Watermark.Text = FormMessages.TestWatermark;
            report.Watermark.Font = new Font("Verdana", 36, FontStyle.Bold);
            report.Watermark.ForeColor = Color.Gray;
            report.DrawWatermark = true;
        }

        /// <summary>
        /// Gets export <see cref="MethodInfo"/> for given <see cref="ReportExportFormat"/>
        /// </summary>
        /// <param name="report"><see cref="XtraReport"/> to export</param>
        /// <param name="exportFormat"><see cref="ReportExportFormat"/></param>
        /// <param name="parameterTypes"></param>
        /// <returns>Specific <see cref="MethodInfo"/> or <c>null</c></returns>
        private static MethodInfo GetExportMethod
            (XtraReport report, ReportExportFormat exportFormat, List<Type> parameterTypes)
        {
            // SingleOrDefault throws if more than one ExportTo overload matches the parameter
            // list, so a new overload on the report type that also accepts these arguments turns a
            // working export into an exception instead of a null.
            return report.GetType().GetMethods()
                .Where(method =>
                    method.Name == $"ExportTo{exportFormat}" &&
                    MatchesOptionalOptions(method, parameterTypes)
                )
                .SingleOrDefault();
        }

        /// <summary>Checks whether the method matches the list of parameter types with the assumption that an additional
        /// optional parameter might be present and which will be ignored.</summary>
        /// <param name="method">The method.</param>
        /// <param name="parameterTypes">The list of parameter types.</param>
        /// <returns>True if the list of parameters is matching, false otherwise.</returns>
        private static bool MatchesOptionalOptions(MethodInfo method, List<Type> parameterTypes)
        {
            List<ParameterInfo> parameterInfos = method.GetParameters().ToList();

            // parameter and parameterTypes need to be equal length AND be assignable
            if (parameterInfos.Count == parameterTypes.Count && ParameterZipAreAssignable(parameterInfos, parameterTypes))
            {
                return true;
            }


            // Explicitly check whether exportOptions that have to be ignored are a valid optional parameter
            if (parameterInfos.Count == parameterTypes.Count + 1)
            {
                ParameterInfo optionsParameter = parameterInfos[parameterInfos.Count - 1];

                // Parameter has to 
                // > have a default value (to ignore it)
                // > be an instance of ExportOptionsBase (to allow every option)
                // > and the rest of the parameter zip has to be assignable
                if (optionsParameter.HasDefaultValue && typeof(ExportOptionsBase).IsAssignableFrom(optionsParameter.ParameterType) && ParameterZipAreAssignable(parameterInfos, parameterTypes))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary> Checks whether all ParameterInfo and Type pairs are assignable.</summary>
        /// <param name="parameter">Parameters that are tested.</param>
        /// <param name="types">Types that are tested.</param>
        /// <returns>True if all parameter and types are assignable, false otherwise.</returns>
        private static bool ParameterZipAreAssignable(IEnumerable<ParameterInfo> parameter, IEnumerable<Type> types)
        {
            // Zip stops at the shorter sequence, so the trailing optional parameter is never
            // compared and an empty type list counts as assignable.
            return parameter.Zip(types, (p, t) => p.ParameterType.IsAssignableFrom(t)).All(isAssignable => isAssignable);
        }

        /// <summary>
        /// Exports given <see cref="XtraReport"/> to given destination using specified <see cref="ReportExportFormat"/> and <see cref="ExportOptionsBase"/>
        /// </summary>
        /// <param name="report"><see cref="XtraReport"/> to export</param>
        /// <param name="exportFormat"><see cref="ReportExportFormat"/> to export <paramref name="report"/></param>
        /// <param name="destination">Export destination like filename or stream</param>
        /// <param name="exportOptions">Optional <see cref="ExportOptionsBase"/></param>
        private static void ExportCore
            (XtraReport report, ReportExportFormat exportFormat, object destination, ExportOptionsBase exportOptions)
        {
            // Only reports implementing IJaltaliaReport get their watermark refreshed; other
            // reports keep whatever watermark state they already have.
            var jaltaliaReport = report as IJaltaliaReport;
            if (jaltaliaReport != null)
            {
                jaltaliaReport.SetWatermark();
            }

            // Handled separately because the Word output is produced by converting the RTF export,
            // not by an ExportTo method on the report.
            if (exportFormat == ReportExportFormat.Docx)
            {
                ExportToDocx(report, destination, exportOptions);
                return;
            }

            // Uses the runtime type of the destination, so a string selects the filename overloads
            // and any Stream subtype selects the stream overloads.
            var parameterTypes = new List<Type> { destination.GetType() };

            if (exportOptions != null)
            {
                parameterTypes.Add(exportOptions.GetType());
            }

            var exportMethod = GetExportMethod(report, exportFormat, parameterTypes);
            if (exportMethod == null)
            {
                throw new NotSupportedException(FormErrors.ReportExportNotSupported.FormatWith(report.GetType().FullName, exportFormat));
            }

            // Type.Missing makes reflection use the parameter's default value when the matched
            // overload has the optional options parameter; a one-parameter overload gets only the
            // destination.
            exportMethod.Invoke(report, exportMethod.GetParameters().Length == 1
                ? new object[] { destination }
                : new object[] { destination, (object)exportOptions ?? Type.Missing });
        }

        /// <summary>
        /// Export Report to RichEdit DOCX 
        /// </summary>
        /// <param name="report">Report</param>
        /// <param name="destination">Destination Stream/File</param>
        /// <param name="exportOptions">Optional ExportOption</param>
        private static void ExportToDocx
            (XtraReport report, object destination, ExportOptionsBase exportOptions)
        {
            using (MemoryStream memoryStream = IoHelper.CreateRecyclableMemoryStream())
            {
                // Export Report to stream with RTF format
                var rtfExportOptions = exportOptions as RtfExportOptions ?? new RtfExportOptions();
                // Forced to a single file so that the RTF stream holds the whole report as one
                // document for the conversion below.
                rtfExportOptions.ExportMode = RtfExportMode.SingleFile;

                report.ExportToRtf(memoryStream, rtfExportOptions);
                // Rewound because the RTF export leaves the position at the end and the document
                // server reads from the current position.
                memoryStream.Position = 0;

                // Create Document based on RTF format
                using (var richEdit = new RichEditDocumentServer())
                {
                    richEdit.LoadDocument(memoryStream, DocumentFormat.Rtf);
                    // The RTF export does not carry the report watermark, so it is redrawn here as
                    // a header shape.
                    if (report.DrawWatermark)
                    {
                        SetWatermark(richEdit, report.Watermark);
                    }

                    // Export Document to destination
                    var exportStream = destination as Stream;
                    if (exportStream != null)
                    {
                        richEdit.SaveDocument(exportStream, DocumentFormat.OpenXml);
                        return;
                    }
                    // A destination that is neither a Stream nor a string is silently ignored, and
                    // nothing is written.
                    var saveFilename = destination as string;
                    if (saveFilename != null)
                    {
                        richEdit.SaveDocument(saveFilename, DocumentFormat.OpenXml);
                    }
                }
            }
        }

        /// <summary>
        /// Sets watermark to <see cref="RichEditDocumentServer"/> document
        /// </summary>
        /// <param name="documentServer"><see cref="RichEditDocumentServer"/> to set watermark for</param>
        /// <param name="watermark"><see cref="XRWatermark"/></param>
        private static void SetWatermark(RichEditDocumentServer documentServer, XRWatermark watermark)
        {
            // Only the first section's header gets the watermark; pages in later sections that use
            // their own header do not show it.
            SSection section = documentServer.Document.Sections[0];
            SDocument header = section.BeginUpdateHeader();

            Shape shape = header.Shapes.InsertTextBox(header.Range.Start);
            TextBox textBox = shape.ShapeFormat.TextBox;

            textBox.Document.AppendText(watermark.Text);
            CharacterProperties charProperties = textBox.Document.BeginUpdateCharacters(textBox.Document.Range);
            charProperties.FontName = watermark.Font.Name;
            charProperties.FontSize = watermark.Font.Size;
            charProperties.Bold = watermark.Font.Style.HasFlag(FontStyle.Bold);
            charProperties.ForeColor = watermark.ForeColor;

            // Document Height or Width with 8 pt. font height didn't work
            Size textSizePixels;
            // The text box size is taken from the measured text, in pixels, of the same font name,
            // size and style applied to the characters.
            using (var font = new Font(charProperties.FontName, charProperties.FontSize.Value, watermark.Font.Style))
            {
                textSizePixels = System.Windows.Forms.TextRenderer.MeasureText(watermark.Text, font);
            }


            textBox.Document.EndUpdateCharacters(charProperties);

            shape.RotationAngle = -45f;
            shape.Size = new SizeF(
                DevExpress.Office.Utils.Units.PixelsToDocumentsF(textSizePixels.Width, documentServer.DpiX),
                DevExpress.Office.Utils.Units.PixelsToDocumentsF(textSizePixels.Height, documentServer.DpiY));

            // An exact height keeps the box at the measured size instead of growing with its
            // content.
            textBox.HeightRule = TextBoxSizeRule.Exact;
            // Centers the box on the page, for example a 210 mm page with a 60 mm wide box gives a
            // horizontal offset of 75 mm, before the -45 degree rotation is applied around its
            // center.
            shape.Offset = new PointF(
                section.Page.Width / 2 - (shape.Size.Width / 2),
                section.Page.Height / 2 - (shape.Size.Height / 2)
            );

            // Must pair with BeginUpdateHeader above, otherwise the header changes are not
            // committed.
            section.EndUpdateHeader(header);
        }

        #endregion
    }
}
