using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Mask.Internal;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraTreeList.Columns;
using Jaltalia.Annotations;
using JetBrains.Annotations;
using Jaltalia.Collections.Concurrent;
using Jaltalia.PersistenceFramework;
using Jaltalia.Serialization;
using Jaltalia.Windows.Forms;

namespace Jaltalia.ComponentModel
{
    /// <inheritdoc cref= "ICustomFormatter"/>
    /// <inheritdoc cref= "IFormatProvider"/>
    /// <summary>
    ///     Formatierungshelfer für Währungsfelder in DevExpress-Controls.
    /// </summary>
    /// <example>
    ///     Anwendungsbeispiel in einer Jaltalia-Form, bei der der Edit-Control <c>txtTotalGross</c> aus dem Datenmodell
    ///     <c>CurrentEntity.Amount</c>
    ///     gebunden ist.
    ///     <code>
    /// protected override void OnAfterInitialize()
    /// {
    ///     base.OnAfterInitialize();
    ///     var currencyFormatProvider = new CurrencyFormatProvider("€");
    ///     currencyFormatProvider.BindToTextEdit(txtTotalGross);
    ///     currencyFormatProvider.BindToColumn(grcAmount);
    /// }
    /// </code>
    /// </example>
    public sealed class CurrencyFormatProvider : IFormatProvider, ICustomFormatter
    {
        /// <summary>
        /// Cloned cultures are shared across instances, one per combination of base culture and
        /// currency symbol, so repeated binding does not clone again.
        /// </summary>
        private static readonly CacheDictionary<(CultureInfo culture, string currencySymbol), CultureInfo> cultureCache =
            new CacheDictionary<(CultureInfo culture, string currencySymbol), CultureInfo>();


        /// <summary>
        ///     Initialisiert eine neue Instanz der <see cref="CurrencyFormatProvider" />-Klasse.
        /// </summary>
        /// <param name="currencySymbol">
        ///     Anzuzeigendes Currency-Symbol.
        /// </param>
        public CurrencyFormatProvider([NotNull] string currencySymbol)
        {
            CurrencySymbol = currencySymbol;
        }

        /// <summary>
        ///     Gets das für den Provider verwendete Currency-Symbol.
        /// </summary>
        [NotNull]
        public string CurrencySymbol { get; }

        /// <summary>
        ///     Bindet den <see cref="CurrencyFormatProvider" /> an einen Control vom Typ <see cref="TextEdit" />.
        /// </summary>
        /// <remarks>
        ///     Ändert dabei die Einstellungen für DisplayFormat und ggf. auch EditFormat der Textbox <paramref name="editControl" />.
        /// </remarks>
        /// <param name="editControl">
        ///     Der TextEdit-Control, an den der <see cref="CurrencyFormatProvider" /> gebunden werden soll.
        /// </param>
        /// <param name="setEditFormat">
        ///     <c>true</c>, wenn Edit- und Display-Format gesetzt werden sollen, ansonsten <c>false</c>; <c>false</c> wenn der
        ///     Currency-Provider
        ///     trotzdem verwendet werden soll.
        /// </param>
        public void BindToTextEdit([NotNull] TextEdit editControl, bool setEditFormat)
        {
            if (editControl == null)
            {
                throw new ArgumentNullException(nameof(editControl));
            }

            // Setting this provider as Format makes the editor route display formatting through
            // Format below.
            editControl.Properties.DisplayFormat.FormatType = FormatType.Custom;
            editControl.Properties.DisplayFormat.FormatString = FormMessages.CurrencyFormatProvider_DisplayFormat.FormatWith(CurrencySymbol);
            editControl.Properties.DisplayFormat.Format = this;

            // A decimal value type with a culture that carries this symbol lets the mask parse the
            // symbol back out of the text.
            var numericOptions = editControl.Properties.MaskSettings.Configure<MaskSettings<MaskType>.Numeric>(null);
            numericOptions.Culture = GetCulture();
            numericOptions.ValueType = typeof(decimal);
            numericOptions.AutoHideDecimalSeparator = false;

            if (setEditFormat)
            {
                // Dieser Mask#-Code ist wichtig, da ansonsten beim Unformatieren der String an den decimal-Setter übergeben wird
                // und dabei eine FormatException fliegt!
                numericOptions.MaskExpression = FormMessages.CurrencyFormatProvider_EditMask.FormatWith(CurrencySymbol);
            }
        }

        /// <inheritdoc cref="BindToTextEdit(DevExpress.XtraEditors.TextEdit,bool)" />
        public void BindToTextEdit(TextEdit editControl)
        {
            BindToTextEdit(editControl, true);
        }

        /// <summary>
        ///     Bindet den <see cref="CurrencyFormatProvider" /> an die angegebene Spalte.
        ///     Um korrektes Verhalten bei Summenzeilen zu ermöglichen wird auch das korrekte Summary-Format gesetzt.
        /// </summary>
        /// <remarks>
        ///     Ändert dabei die Einstellungen für DisplayFormat der Spalte <paramref name="gridColumn" />.
        /// </remarks>
        /// <param name="gridColumn">
        ///     Die DevExpress Grid-Spalte, an den der <see cref="CurrencyFormatProvider" /> gebunden werden soll.
        /// </param>
        public void BindToColumn([NotNull] GridColumn gridColumn)
        {
            if (gridColumn == null)
            {
                throw new ArgumentNullException(nameof(gridColumn));
            }

            var displayFormatString = FormMessages.CurrencyFormatProvider_DisplayFormat.FormatWith(CurrencySymbol);
            gridColumn.DisplayFormat.FormatType = FormatType.Custom;
            gridColumn.DisplayFormat.FormatString = displayFormatString;
            gridColumn.DisplayFormat.Format = this;
            // Only grid summary items are rewritten; None keeps its format, Custom gets the bare
            // currency format, and any unknown summary type throws.
            foreach (var item in gridColumn.Summary.OfType<GridColumnSummaryItem>())
            {
                string formatPrefix;
                switch (item.SummaryType)
                {
                    case DevExpress.Data.SummaryItemType.Average:
                        formatPrefix = FormMessages.CurrencyFormatProvider_SummaryFormat_Average;
                        break;
                    case DevExpress.Data.SummaryItemType.Count:
                        formatPrefix = FormMessages.CurrencyFormatProvider_SummaryFormat_Count;
                        break;
                    case DevExpress.Data.SummaryItemType.Max:
                        formatPrefix = FormMessages.CurrencyFormatProvider_SummaryFormat_Maximum;
                        break;
                    case DevExpress.Data.SummaryItemType.Min:
                        formatPrefix = FormMessages.CurrencyFormatProvider_SummaryFormat_Minimum;
                        break;
                    case DevExpress.Data.SummaryItemType.Sum:
                        formatPrefix = FormMessages.CurrencyFormatProvider_SummaryFormat_Sum;
                        break;
                    case DevExpress.Data.SummaryItemType.None:
                        formatPrefix = null;
                        break;
                    case DevExpress.Data.SummaryItemType.Custom:
                        formatPrefix = string.Empty;
                        break;
                    default:
                        throw ExceptionBuilder.SwitchClauseDefaultError(item.SummaryType);
                }

                if (formatPrefix != null)
                {
                    // The summary text is the localized prefix followed by the currency display
                    // format.
                    item.SetSummary(item.SummaryType, formatPrefix + displayFormatString, CultureInfo.CurrentCulture, DevExpress.Data.SummaryMode.Mixed);
                }
            }
        }

        public void BindToTreeListColumn([NotNull] TreeListColumn treeListColumn)
        {
            if (treeListColumn == null)
            {
                throw new ArgumentNullException(nameof(treeListColumn));
            }

            var displayFormatString = FormMessages.CurrencyFormatProvider_DisplayFormat.FormatWith(CurrencySymbol);
            treeListColumn.Format.FormatType = FormatType.Custom;
            treeListColumn.Format.FormatString = displayFormatString;
            treeListColumn.Format.Format = this;

            string summaryFormat;
            switch (treeListColumn.SummaryFooter)
            {
                case DevExpress.XtraTreeList.SummaryItemType.Average:
                    summaryFormat = FormMessages.CurrencyFormatProvider_SummaryFormat_Average;
                    break;
                case DevExpress.XtraTreeList.SummaryItemType.Count:
                    summaryFormat = FormMessages.CurrencyFormatProvider_SummaryFormat_Count;
                    break;
                case DevExpress.XtraTreeList.SummaryItemType.Max:
                    summaryFormat = FormMessages.CurrencyFormatProvider_SummaryFormat_Maximum;
                    break;
                case DevExpress.XtraTreeList.SummaryItemType.Min:
                    summaryFormat = FormMessages.CurrencyFormatProvider_SummaryFormat_Minimum;
                    break;
                case DevExpress.XtraTreeList.SummaryItemType.Sum:
                    summaryFormat = FormMessages.CurrencyFormatProvider_SummaryFormat_Sum;
                    break;
                case DevExpress.XtraTreeList.SummaryItemType.None:
                    summaryFormat = null;
                    break;
                case DevExpress.XtraTreeList.SummaryItemType.Custom:
                    summaryFormat = string.Empty;
                    break;
                default:
                    throw ExceptionBuilder.SwitchClauseDefaultError(treeListColumn.SummaryFooter);
            }

            if (summaryFormat != null)
            {
                // Tree list footers follow the same prefix rules as grid summaries.
                treeListColumn.SummaryFooterStrFormat = summaryFormat + displayFormatString;
            }
        }

        /// <summary>
        ///     Bindet den <see cref="CurrencyFormatProvider" /> an einen DevExpress-LabelControl an.
        /// </summary>
        /// <param name="labelControl">
        ///     Das Label der entsprechend formatiert werden soll.
        /// </param>
        /// <remarks>
        ///     Dieser Binding-Helfer ist wichtig, da LabelControls keine OutputFormat-Property kennen und das entsprechende
        ///     OutputFormat
        ///     sonst in Jaltalia umständlich extra abgearbeitet werden muss.
        /// </remarks>
        public void BindToLabel([NotNull] LabelControl labelControl)
        {
            if (labelControl == null)
            {
                throw new ArgumentNullException(nameof(labelControl));
            }

            var dataBinding = labelControl.DataBindings["Text"];
            if (dataBinding != null)
            {
                // Only an existing Text binding is hooked; a label bound later, or not bound at
                // all, stays unformatted.
                dataBinding.Format += CurrencyLabel_Format;
            }
        }

        private void CurrencyLabel_Format(object sender, ConvertEventArgs e)
        {
            // The label text is formatted with no format string, so it always takes the default
            // currency display format.
            e.Value = Format(null, e.Value, null);
        }

        /// <inheritdoc cref="IFormatProvider.GetFormat(System.Type)" />
        public object GetFormat(Type formatType)
        {
            // Only ICustomFormatter is served, so string.Format calls Format below with this as
            // provider.
            if (formatType != typeof(ICustomFormatter))
            {
                return null;
            }

            return this;
        }

        /// <inheritdoc cref="ICustomFormatter.Format(string,object,System.IFormatProvider)" />
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // A null value shows as an empty string rather than a symbol alone.
            if (arg == null)
            {
                return string.Empty;
            }

            if (!format.IsNullOrWhiteSpace())
            {
                // Der Custom-Formatter muss auch zum Anzeigen von Numerics verwendet werden können, wenn eine Format-Weisung
                // gegeben wird. Die CurrencySymbol-Unterstützung ist nur ein netter Zusatz.
                if (decimal.TryParse(arg.ToString(), out var number))
                {
                    return number.ToString(format, CultureInfo.CurrentCulture);
                }

                // Non-numeric values use the format as a composite pattern, with the value as {0}
                // and the currency symbol as {1}.
                return format.FormatWith(arg, CurrencySymbol);
            }

            return FormMessages.CurrencyFormatProvider_DisplayFormat.FormatWith(CurrencySymbol).FormatWith(arg);
        }

        private CultureInfo GetCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // When the current culture already uses this symbol it is returned unchanged and no
            // clone is made.
            if (culture.NumberFormat.CurrencySymbol != CurrencySymbol)
            {
                culture = cultureCache.GetValue((culture, CurrencySymbol), CopyCulture);
            }

            return culture;
        }

        private static CultureInfo CopyCulture((CultureInfo culture, string currencySymbol) key)
        {
            // The culture is cloned first because the current culture may be read-only and is
            // shared with the whole thread.
            var culture = key.culture.CloneObject();
            culture.NumberFormat.CurrencySymbol = key.currencySymbol;
            return culture;
        }
    }
}
