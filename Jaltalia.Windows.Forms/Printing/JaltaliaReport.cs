/*
 * Base class for reports built on XtraReport that adds printing, export, parameter, customization
 * and binding-persistence behaviour. Preview and print each run through a short-lived
 * ReportPrintTool; when printing starts, the print document takes its name from the root entity of
 * ReportModel and its copy count from Copies, and derived reports can then adjust it through
 * OnStartPrint. Entities and data sources reach the report only through the view model returned by
 * ReportModel. When the layout is serialized, the bindings of controls, report bands, calculated
 * fields and formatting rules to BindingSource fields are stored as a single string keyed by field
 * name. After deserialization they are re-attached lazily, before each print and on designer load,
 * and the applied flag is reset after printing so the next print binds again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Native.Parameters;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.Serialization;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;
using Jaltalia.Annotations;
using JetBrains.Annotations;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Diagnostics;
using Jaltalia.Io;
using Jaltalia.PersistenceFramework;
using Jaltalia.Serialization;
using Jaltalia.Windows.Forms.Printing.Internal;

namespace Jaltalia.Printing
{
    /// <inheritdoc cref="IJaltaliaReport" />
    /// <summary>
    ///     Standardbasisklasse für Jaltalia-Reports.
    /// </summary>
    public class JaltaliaReport : XtraReport, IJaltaliaReport
    {
        /// <summary>
        /// One log instance shared by all reports; the serialization hooks write their progress and
        /// counts to it.
        /// </summary>
        private static readonly JaltaliaLog log = JaltaliaLog<JaltaliaReport>.Log;

        /// <summary>
        /// Set by ApplyDeserializedProperties and cleared again in OnAfterPrint, so stored bindings
        /// are re-attached once per print cycle rather than on every OnBeforePrint call.
        /// </summary>
        private bool arePropertiesApplied;
        /// <summary>
        /// Binding set read in DeserializeProperties; it stays null when the layout has no stored
        /// string or the string cannot be parsed.
        /// </summary>
        private CustomBindingSet deserializedBindingSet;

        /// <summary>
        /// Key under which SerializeProperties writes the binding set and DeserializeProperties
        /// reads it back; both sides must use the same name, or stored bindings are not found.
        /// </summary>
        private const string BindingSetSerializationName = "customBindingSet";

        /// <summary>
        /// True while a layout from ApplyCustomization is loaded; only then does a call without
        /// customization data reload the initial layout.
        /// </summary>
        private bool isCustomLayoutLoaded;

        #region Printing

        /// <inheritdoc />
        /// <summary>
        ///     Zeigt die Druckvorschau an.
        /// </summary>
        /// <seealso cref="T:DevExpress.XtraReports.UI.ReportPrintTool.ShowPreviewDialog" />
        public void ShowPreviewDialog()
        {
            // The print tool is disposed once the preview dialog has closed.
            using (var printTool = new ReportPrintTool(this, false))
            {
                printTool.ShowPreviewDialog();
            }
        }

        /// <inheritdoc />
        /// <summary>
        ///     Druckt den Report.
        /// </summary>
        public void Print()
        {
            // Same pattern as ShowPreviewDialog, but sends the report straight to the printer.
            using (var printTool = new ReportPrintTool(this, false))
            {
                printTool.Print();
            }
        }

        protected override void OnReportInitialize()
        {
            base.OnReportInitialize();

            // The StartPrint handler is attached only at runtime, so design-time previews do not
            // touch ReportModel.
            if (EnvironmentHelper.IsRuntimeMode)
            {
                PrintingSystem.StartPrint += StartPrint;
            }
        }

        private void StartPrint(object sender, PrintDocumentEventArgs e)
        {
            // ReportModelChecked throws InvalidOperationException when ReportModel returns null,
            // so printing a report that does not override ReportModel fails at this point; a root
            // entity that is not an IBusinessEntity simply keeps the default document name.
            var entity = ReportModelChecked.RootEntity as IBusinessEntity;
            if (entity != null)
            {
                e.PrintDocument.DocumentName = entity.DisplayName;
            }

            // Zero or a negative value leaves the printer's own copy count untouched; the cast to
            // short keeps values only up to 32767 intact.
            if (Copies > 0)
            {
                e.PrintDocument.PrinterSettings.Copies = (short)Copies;
            }

            // Called last, so an override sees and can replace the document name and copy count
            // set above.
            OnStartPrint(e.PrintDocument);
        }

        protected override void AfterReportPrint()
        {
            base.AfterReportPrint();

            // Set after every completed print; nothing shown here resets it to false.
            WasPrinted = true;
        }

        /// <inheritdoc />
        /// <summary>
        ///     Gets a value indicating whether gibt an, ob der Report schon mal gedruckt wurde.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool WasPrinted { get; private set; }

        /// <inheritdoc />
        /// <summary>
        ///     Gets or sets die Anzahl der Kopien, wird beim Drucken verwendet.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Copies { get; set; }

        /// <inheritdoc />
        /// <summary>
        ///     Setzt das Entity für den Druck.
        /// </summary>
        /// <remarks>
        ///     Darf nur gesetzt werden, wenn der Report nicht den Wert einer parentChildPrintCollection hat.
        /// </remarks>
        /// <param name="entity"></param>
        public virtual void SetEntity([NotNull] object entity)
        {
            // A null argument is rejected before ReportModelChecked is read, so this exception
            // comes before any missing-model error.
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // An IBusinessEntity becomes the root entity of the view model; any other object, such
            // as a list, is handed over as the root data source instead.
            var businessEntity = entity as IBusinessEntity;
            if (businessEntity != null)
            {
                ReportModelChecked.SetRootEntity(businessEntity, true, null);
            }
            else
            {
                ReportModelChecked.SetRootDataSource(entity);
            }
        }

        #region Events

        /// <summary>
        ///     Wird beim Start des Drucks mit dem zu druckenden Dokument aufgerufen.
        /// </summary>
        /// <param name="document">
        ///     Das der
        ///     <see
        ///         cref="P:DevExpress.XtraPrinting.PrintDocumentEventArgs.PrintDocument" />
        /// </param>
        /// <remarks>
        ///     Überschreibbar von abgeleiteten Reports.
        /// </remarks>
        /// <seealso cref="P:DevExpress.XtraPrinting.PrintDocumentEventArgs.PrintDocument" />
        [MayOmitBaseMethodCall]
        protected virtual void OnStartPrint([NotNull] PrintDocument document)
        {
        }

        #endregion

        /// <summary>
        /// Returns null by default; a derived report must override it before SetEntity or printing
        /// can be used, since both go through ReportModelChecked.
        /// </summary>
        protected virtual Windows.Forms.ViewModelBase ReportModel
        {
            get { return null; }
        }

        private Windows.Forms.ViewModelBase ReportModelChecked
        {
            get
            {
                var reportModel = ReportModel;
                if (reportModel == null)
                {
                    // The message names the ReportModel property, which tells the developer which
                    // override is missing.
                    throw new InvalidOperationException(Windows.Forms.FormErrors.MissingPropertyValue.FormatWith(nameof(ReportModel)));
                }

                return reportModel;
            }
        }

        #endregion

        #region Export

        /// <summary>
        ///     Exportiert den Report in eine bestimmte Datei.
        /// </summary>
        /// <param name="exportFormat">
        ///     Exportformat.
        /// </param>
        /// <param name="filename">
        ///     Dateiname, immer inklusive Dateiendung.
        /// </param>
        /// <param name="exportOptions">
        ///     Optional. Die
        ///     <see
        ///         cref="T:DevExpress.XtraPrinting.ExportOptionsBase" />
        ///     .
        /// </param>
        /// <seealso cref="T:DevExpress.XtraPrinting.ExportOptionsBase" />
        public virtual void Export(ReportExportFormat exportFormat, [NotNull] string filename, object exportOptions)
        {
            // exportOptions is cast directly to ExportOptionsBase: null passes through, while an
            // object of any other type raises InvalidCastException before the export starts.
            Windows.Forms.XtraReportExtensions.Export(this, exportFormat, filename, (ExportOptionsBase)exportOptions);
        }

        /// <summary>
        ///     Exportiert den Report in einen Stream.
        /// </summary>
        /// <param name="exportFormat">
        ///     Exportformat.
        /// </param>
        /// <param name="stream">
        ///     Ziel-Stream.
        /// </param>
        /// <param name="exportOptions">
        ///     Optional. Die
        ///     <see
        ///         cref="T:DevExpress.XtraPrinting.ExportOptionsBase" />
        ///     .
        /// </param>
        /// <seealso cref="T:DevExpress.XtraPrinting.ExportOptionsBase" />
        public virtual void Export(ReportExportFormat exportFormat, [NotNull] Stream stream, object exportOptions)
        {
            // Same cast rule as the file export; the stream is only passed on, and its lifetime
            // remains with the caller.
            Windows.Forms.XtraReportExtensions.Export(this, exportFormat, stream, (ExportOptionsBase)exportOptions);
        }

        #endregion

        #region Interface IJaltaliaReport

        void IJaltaliaReport.SetParameters(ICollection parameters)
        {
            // A null collection is ignored, so the report keeps its current parameter values.
            if (parameters == null)
            {
                return;
            }

            // A ParameterCollection copies name, description and value of each parameter into this
            // report's Parameters.
            var xtraParameter = parameters as ParameterCollection;
            if (xtraParameter != null)
            {
                foreach (var item in xtraParameter)
                {
                    Windows.Forms.ParameterExtensions.SetParameter(Parameters, item.Name, item.Description, item.Value);
                }

                return;
            }

            // For a dictionary, each key's ToString() becomes the parameter name and no
            // description is passed; for example, {"Count": 3} results in SetParameter(Parameters,
            // "Count", null, 3).
            var dictionary = parameters as IDictionary;
            if (dictionary != null)
            {
                foreach (DictionaryEntry item in dictionary)
                {
                    Windows.Forms.ParameterExtensions.SetParameter(Parameters, item.Key.ToString(), null, item.Value);
                }

                return;
            }

            // Any other collection type is rejected with its qualified type name, so unsupported
            // callers fail at once instead of being silently ignored.
            throw new ArgumentException(
                Windows.Forms.FormErrors.WrongArgumentType.FormatWith(parameters.GetType().GetQualifiedTypeName(), nameof(parameters)));
        }

        string IJaltaliaReport.PrinterName
        {
            // Forwards to the PrinterName inherited from XtraReport, so both views share one
            // value.
            get { return PrinterName; }

            set { PrinterName = value; }
        }

        #endregion

        #region Watermark

        /// <summary>
        ///     Setzt das Watermark des Reports, falls in den Anwendungsparametern hinterlegt.
        /// </summary>
        public void SetWatermark()
        {
            // Whether a watermark is set depends on the application parameters read by the
            // extension method.
            Windows.Forms.XtraReportExtensions.SetWatermark(this);
        }

        #endregion

        #region Customization

        public virtual void ApplyCustomization([CanBeNull] IReportCustomization customization)
        {
            // A customization without data is handled like a null customization and may lead to
            // the reset branch below.
            var data = customization?.CreateDataStream();
            if (data != null)
            {
                using (data)
                {
                    // The stream is disposed after loading, so the customization must create a new
                    // stream on each call.
                    LoadLayout(data);
                    isCustomLayoutLoaded = true;
                }
            }
            else if (isCustomLayoutLoaded)
            {
                // Neuladen, um Customization rückgängig zu machen
                using (var initial = CreateClone())
                {
                    using (var designPanel = new XRDesignPanel())
                    {
                        using (var ms = IoHelper.CreateRecyclableMemoryStream())
                        {
                            // The clone is opened in a design panel before its layout is saved;
                            // the panel, clone and stream are all disposed at the end of this
                            // block.
                            designPanel.OpenReport(initial);
                            initial.SaveLayout(ms);
                            // SaveLayout leaves the stream at its end, so it must be rewound
                            // before LoadLayout reads it.
                            ms.Position = 0;
                            LoadLayout(ms);
                            isCustomLayoutLoaded = false;
                        }
                    }
                }
            }
        }

        #endregion

        #region DesignerSerialization

        protected override void OnBeforePrint(PrintEventArgs e)
        {
            // Stored bindings are attached before the report generates its data, once per print
            // cycle.
            base.OnBeforePrint(e);
            if (!arePropertiesApplied)
            {
                ApplyDeserializedProperties();
            }
        }

        protected override void OnDesignerLoaded(DesignerLoadedEventArgs e)
        {
            // The designer also needs the re-attached bindings, otherwise the bound controls would
            // appear without data sources.
            base.OnDesignerLoaded(e);
            if (!arePropertiesApplied)
            {
                ApplyDeserializedProperties();
            }
        }

        /// <summary>
        ///     Hook-Methode für Serialisierung.
        /// </summary>
        /// <remarks>
        ///     Aufgrund des de/serialization from XtraReport, werden alle BindingSources ebenso serialisiert.
        ///     Das ist unerwünscht. Stattdessen serialisieren wir unter Angabe des Property- und Felddaten.
        /// </remarks>
        /// <param name="serializer"></param>
        protected override void SerializeProperties([NotNull] XRSerializer serializer)
        {
            log.Debug("SerializeProperties - Start");

            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // Maps each BindingSource instance to the name of the non-public instance field that
            // holds it; if two fields hold the same instance, only the first field found keeps its
            // name.
            var bindingSources = new Dictionary<BindingSource, string>();
            foreach (var item in GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (typeof(BindingSource).IsAssignableFrom(item.FieldType))
                {
                    var bindingSource = item.GetValue(this) as BindingSource;
                    if (bindingSource != null && !bindingSources.ContainsKey(bindingSource))
                    {
                        bindingSources.Add(bindingSource, item.Name);
                    }
                }
            }

            log.DebugFormat("{0} BindingSources im Report gefunden", bindingSources.Count);

            // Without any BindingSource field, nothing is extracted and only the base
            // serialization runs.
            if (bindingSources.Count > 0)
            {
                var bindingSet = new CustomBindingSet();
                // Only components in the report's Container are examined; without a container the
                // binding set stays empty and no string is written.
                if (Container != null)
                {
                    foreach (var item in Container.Components)
                    {
                        ExtractBindings(bindingSources, bindingSet, (IComponent)item);
                    }
                }

                if (bindingSet.HasBindings)
                {
                    // The binding set is stored only when it holds at least one binding, so
                    // layouts without such bindings carry no extra entry.
                    serializer.SerializeString(BindingSetSerializationName, StringConvert.ToString(bindingSet));
                }

                log.DebugFormat("{0} Bindings serialisiert", bindingSet.BindingInfos.Count);
                log.DebugFormat("{0} BaseBindings serialisiert", bindingSet.ReportBaseBindings.Count);
                log.DebugFormat("{0} CalculatedFieldBindings serialisiert", bindingSet.CalculatedFieldBindings.Count);
                log.DebugFormat("{0} FormattingRuleBindings serialisiert", bindingSet.FormattingRuleBindings.Count);
            }

            // Base serialization runs in every case, including when no binding set was written.
            base.SerializeProperties(serializer);

            log.Debug("SerializeProperties - Ende");
        }

        /// <summary>
        /// Adds the bindings of a single component to bindingSet, in the form needed by the
        /// matching Apply method; components of any other kind are ignored.
        /// </summary>
        private static void ExtractBindings(
            IDictionary<BindingSource, string> bindingSources, CustomBindingSet bindingSet, IComponent component)
        {
            var control = component as XRControl;
            if (control != null)
            {
                if (control.DataBindings != null)
                {
                    foreach (var item in control.DataBindings.OfType<XRBinding>())
                    {
                        // Stays null for a data source that is neither null nor a known
                        // BindingSource, and the binding is then not recorded.
                        string bindingSourceFieldName = null;

                        // DataSource nicht speichern
                        if (!(item.DataSource is ParametersDataSource))
                        {
                            // An empty field name marks an unbound control; on load it is bound
                            // with a null data source.
                            if (item.DataSource == null)
                            {
                                // Ungebundene Report-Controls immer auf null setzen
                                bindingSourceFieldName = string.Empty;
                            }
                            else if (item.DataSource is BindingSource)
                            {
                                // A BindingSource that is not held in a field leaves the name
                                // null, so that binding is dropped.
                                bindingSources.TryGetValue((BindingSource)item.DataSource, out bindingSourceFieldName);
                            }

                            if (bindingSourceFieldName != null)
                            {
                                // Stores control name, bound property, field name, data member and
                                // format string, which ApplyBindingInfos uses to find and rebuild
                                // the binding.
                                bindingSet.BindingInfos.Add(new CustomBindingInfo(
                                                                control.Name, item.PropertyName, bindingSourceFieldName, item.DataMember,
                                                                item.FormatString));
                            }
                        }
                    }
                }

                var reportBase = control as XtraReportBase;
                if (reportBase != null)
                {
                    // A band with no data source is stored with an empty field name; one bound to
                    // a known BindingSource is stored with that field's name. The format slot
                    // carries the FilterString, which ApplyBaseBindings restores.
                    var bindingSourceFieldName = string.Empty;
                    if (reportBase.DataSource == null
                        || (reportBase.DataSource is BindingSource reportBaseSource
                            && bindingSources.TryGetValue(reportBaseSource, out bindingSourceFieldName)))
                    {
                        bindingSet.ReportBaseBindings.Add(new CustomBindingInfo(
                                                              control.Name, string.Empty, bindingSourceFieldName, reportBase.DataMember,
                                                              reportBase.FilterString));
                    }
                }

                // A control is never also a calculated field or a formatting rule, so processing
                // ends here.
                return;
            }

            // Unlike controls, a calculated field without a known BindingSource is not recorded at
            // all, so it keeps whatever data source the base layout gives it.
            var calculatedField = component as CalculatedField;
            if (calculatedField != null)
            {
                string bindingSourceFieldName;
                if (calculatedField.DataSource is BindingSource calculatedFieldSource
                    && bindingSources.TryGetValue(calculatedFieldSource, out bindingSourceFieldName))
                {
                    bindingSet.CalculatedFieldBindings.Add(new CustomBindingInfo(
                                                               calculatedField.Name, string.Empty, bindingSourceFieldName,
                                                               calculatedField.DataMember, string.Empty));
                }

                return;
            }

            var formattingRule = component as FormattingRule;
            // Formatting rules without a data source are skipped at once; the rest follow the same
            // rule as calculated fields.
            if (formattingRule != null && formattingRule.DataSource != null)
            {
                string bindingSourceFieldName;
                if (formattingRule.DataSource is BindingSource formattingRuleSource
                    && bindingSources.TryGetValue(formattingRuleSource, out bindingSourceFieldName))
                {
                    bindingSet.FormattingRuleBindings.Add(new CustomBindingInfo(
                                                              formattingRule.Name, string.Empty, bindingSourceFieldName,
                                                              formattingRule.DataMember, string.Empty));
                }
            }
        }

        /// <summary>
        ///     Bindet die Bindings, sofern sie vorher deserialisiert wurden.
        /// </summary>
        protected virtual void ApplyDeserializedProperties()
        {
            // When nothing was deserialized, the flag is still set so the Before-Print and
            // designer hooks do not try again.
            if (deserializedBindingSet == null || !deserializedBindingSet.HasBindings)
            {
                arePropertiesApplied = true;
                return;
            }

            IDictionary<string, BindingSource> bindingSources = null;
            if (deserializedBindingSet.HasBindings)
            {
                // Field name to BindingSource instance, built the same way as in
                // SerializeProperties; a field that has not been assigned maps to null, and its
                // bindings then receive a null data source.
                bindingSources = new Dictionary<string, BindingSource>();
                foreach (var item in GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    if (typeof(BindingSource).IsAssignableFrom(item.FieldType) && !bindingSources.ContainsKey(item.Name))
                    {
                        bindingSources.Add(item.Name, item.GetValue(this) as BindingSource);
                    }
                }
            }

            // Order of steps: report bands first, then control bindings, then calculated fields,
            // then formatting rules; each group is handled only when it contains entries.
            if (!deserializedBindingSet.ReportBaseBindings.IsNullOrEmpty())
            {
                log.DebugFormat("ApplyDeserializedProperties - {0} BaseBindings vorhanden", deserializedBindingSet.ReportBaseBindings.Count);
                ApplyBaseBindings(bindingSources);
            }

            if (!deserializedBindingSet.BindingInfos.IsNullOrEmpty())
            {
                log.DebugFormat("ApplyDeserializedProperties - {0} Bindings vorhanden", deserializedBindingSet.BindingInfos.Count);
                ApplyBindingInfos(bindingSources);
            }

            if (!deserializedBindingSet.CalculatedFieldBindings.IsNullOrEmpty())
            {
                log.DebugFormat(
                                "ApplyDeserializedProperties - {0} CalculatedFieldBindings vorhanden", deserializedBindingSet.CalculatedFieldBindings.Count);
                ApplyCalculatedFieldBindings(bindingSources);
            }

            if (!deserializedBindingSet.FormattingRuleBindings.IsNullOrEmpty())
            {
                log.DebugFormat(
                                "ApplyDeserializedProperties - {0} FormattingRuleBindings vorhanden", deserializedBindingSet.FormattingRuleBindings.Count);
                ApplyFormattingRules(bindingSources);
            }

            arePropertiesApplied = true;
        }

        private void ApplyFormattingRules(IDictionary<string, BindingSource> bindingSources)
        {
            foreach (var info in deserializedBindingSet.FormattingRuleBindings)
            {
                BindingSource dataSource = null;
                // An empty field name means an unbound rule with a null data source; a name that
                // has no BindingSource field here skips the entry.
                if (info.DataSource.IsNullOrEmpty() || bindingSources.TryGetValue(info.DataSource, out dataSource))
                {
                    // The stored component name is looked up as a field name, public or not, so a
                    // rule is restored only when its Name matches the field that holds it.
                    var fieldInfo = GetType()
                        .GetField(info.Field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                    if (fieldInfo != null)
                    {
                        // The field value is cast to FormattingRule without a check, so a field of
                        // that name holding another type raises InvalidCastException.
                        var currentRule = (FormattingRule)fieldInfo.GetValue(this);

                        currentRule.DataSource = dataSource;
                        currentRule.DataMember = info.DataMember;
                    }
                }
            }
        }

        private void ApplyCalculatedFieldBindings(IDictionary<string, BindingSource> bindingSources)
        {
            foreach (var info in deserializedBindingSet.CalculatedFieldBindings)
            {
                BindingSource dataSource = null;
                if (info.DataSource.IsNullOrEmpty() || bindingSources.TryGetValue(info.DataSource, out dataSource))
                {
                    // Calculated fields are looked up by name in CalculatedFields rather than
                    // through a field; entries with no match are skipped.
                    var field = CalculatedFields.FirstOrDefault(calcField => calcField.Name == info.Field);
                    if (field != null)
                    {
                        field.DataSource = dataSource;
                        field.DataMember = info.DataMember;
                    }
                }
            }
        }

        /// <summary>
        ///     Innerhalb des Reports gespeicherte BindingInfos werden im Report DataBindings der XRControls hinterlegt.
        /// </summary>
        private void ApplyBindingInfos(IDictionary<string, BindingSource> bindingSources)
        {
            foreach (var info in deserializedBindingSet.BindingInfos)
            {
                BindingSource dataSource = null;
                if (info.DataSource.IsNullOrEmpty() || bindingSources.TryGetValue(info.DataSource, out dataSource))
                {
                    // The stored control name is resolved through FindControl; entries whose
                    // control no longer exists are skipped.
                    var control = FindControl(info.Field, false);
                    if (control != null)
                    {
                        var binding = control.DataBindings[info.Property];
                        if (binding != null)
                        {
                            // An existing binding for the property is reassigned in place;
                            // otherwise a new binding is added with the same data member and
                            // format.
                            binding.Assign(dataSource, info.DataMember);
                            binding.FormatString = info.Format;
                        }
                        else
                        {
                            control.DataBindings.Add(info.Property, dataSource, info.DataMember, info.Format);
                        }
                    }
                }
            }
        }

        private void ApplyBaseBindings(IDictionary<string, BindingSource> bindingSources)
        {
            foreach (var info in deserializedBindingSet.ReportBaseBindings)
            {
                BindingSource dataSource = null;
                if (info.DataSource.IsNullOrEmpty() || bindingSources.TryGetValue(info.DataSource, out dataSource))
                {
                    // Bands are resolved only through non-public instance fields whose type
                    // derives from XtraReportBase; a null field value is skipped.
                    var fieldInfo = GetType().GetField(info.Field, BindingFlags.Instance | BindingFlags.NonPublic);
                    if (fieldInfo != null
                        && typeof(XtraReportBase).IsAssignableFrom(fieldInfo.FieldType))
                    {
                        var report = fieldInfo.GetValue(this) as XtraReportBase;
                        if (report != null)
                        {
                            report.DataSource = dataSource;
                            report.DataMember = info.DataMember;
                            // The format slot of a band entry holds the band's FilterString, as
                            // written by ExtractBindings.
                            report.FilterString = info.Format;
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Hook-Methode für Deserialisierung.
        /// </summary>
        /// <remarks>
        ///     Aufgrund des de/serialization from XtraReport, werden alle BindingSources ebenso serialisiert.
        ///     Das ist unerwünscht. Stattdessen serialisieren wir unter Angabe des Property- und Felddaten.
        /// </remarks>
        /// <param name="serializer"></param>
        protected override void DeserializeProperties([NotNull] XRSerializer serializer)
        {
            log.Debug("DeserializeProperties - Start");

            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // The base properties are loaded first; the binding set is then read separately under
            // its own key.
            base.DeserializeProperties(serializer);

            // Reset first, so a layout without a binding string does not keep the bindings of a
            // layout loaded earlier.
            deserializedBindingSet = null;
            var bindingSetSerializationString = serializer.DeserializeString(BindingSetSerializationName, string.Empty);
            if (!bindingSetSerializationString.IsNullOrEmpty())
            {
                try
                {
                    // A string that cannot be parsed is logged and leaves the set null, so the
                    // layout still loads, only without re-attached bindings.
                    deserializedBindingSet = StringConvert.ToValue<CustomBindingSet>(bindingSetSerializationString);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat(ex, "Fehler beim Laden des BindingSet");
                }
            }

            // Script references point to the assembly file that declares the concrete report type,
            // so report scripts can use its types.
            ScriptReferencesString = GetType().Assembly.Location;

            log.Debug("DeserializeProperties - Ende");
        }

        protected override void OnAfterPrint(EventArgs e)
        {
            base.OnAfterPrint(e);

            // Allows OnBeforePrint of the next print run to attach the stored bindings again.
            arePropertiesApplied = false;
        }

        #endregion
    }
}
