/*
 * Fills a collection or a DataTable, or yields a lazy sequence, with objects built from the rows
 * of a spreadsheet sheet or of tab-separated text. Each public entry point hands ReadRowsCore
 * three things: a delegate that creates items, an optional delegate that removes rejected items,
 * and a list of property wrappers. ReadRowsCore completes the parameters and filters the wrappers
 * by MemberNames. It then finds the header line, reorders the wrappers against the header texts
 * and dispatches on ImportSource to the sheet or text row iterator. Those iterators run lazily,
 * write each wrapper's value into a fresh item, and call parameters.Close in a finally block once
 * enumeration ends, fails or is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using Jaltalia.Extensions;
using Jaltalia.Extensions.Internal;
using Jaltalia.Internal;
using Jaltalia.Mapping;
using Jaltalia.Office.Excel;

namespace Jaltalia.Office.Excel
{
    /// <summary>
    /// Importiert Tabellendaten aus Excel oder aus Text in Datenobjekte.
    /// </summary>
    public sealed partial class ExcelImport
    {
        /// <summary>
        /// Shared, mutable state for every run: CompleteParameters fills in TextRows or SheetReader
        /// on it, and Close clears the readers again when this import opened them.
        /// </summary>
        private readonly ExcelImportParameters parameters;

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="ExcelImport"/>-Klasse.
        /// </summary>
        /// <param name="parameters">
        /// Importparameter.
        /// </param>
        public ExcelImport(ExcelImportParameters parameters)
        {
            this.parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
        }

        /// <summary>
        /// Fügt in die angegebene Auflistung Datenobjekte ein, die aus den eingelesenen Zeilen erstellt werden.
        /// Jedes Datenobjekt muss den Datenvertrag der erwarteten Spalten implementieren.
        /// </summary>
        /// <param name="items">
        /// Zu befüllende Auflistung.
        /// </param>
        public void Execute<TItem>(ICollection<TItem> items)
            where TItem : class, new()
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            // Items are already in the collection when createItem returns, so no add delegate is
            // passed. A rejected row's item is taken out again through items.Remove.
            ExecuteCore<TItem>(GetCreateItemFunc(items), null, item => items.Remove(item), CreateWrappers<TItem>());
        }

        private IList<IPropertyWrapper<TItem>> CreateWrappers<TItem>()
        {
            // Explicit mappings win. Otherwise the default mappings of TItem decide which
            // wrappers, and so which columns, exist.
            var propertyMappings = parameters.PropertyMappings ?? PropertyMappings.Default<TItem>();
            return ExportHelper.CreateWrappers<TItem>(propertyMappings, 0, parameters.TrimOption, parameters.ForceRequiredDataMembers);
        }

        /// <summary>
        /// Fügt in die angegebene <see cref="DataTable"/> neue <see cref="DataRow"/>-Objekte ein, die aus den eingelesenen Zeilen erstellt
        /// werden.
        /// </summary>
        /// <param name="table">
        /// Zu befüllende Tabelle.
        /// </param>
        public void Execute(DataTable table)
        {
            if (table == null) throw new ArgumentNullException(nameof(table));

            // BeginLoadData suspends notifications, index maintenance and constraints while rows
            // are loaded. The finally block restores them even when a row write throws.
            table.BeginLoadData();
            try {
                // NewRow does not attach the row to the table, so each accepted row is added
                // explicitly. A rejected row was never added and is simply dropped, so no remove
                // delegate is needed.
                ExecuteCore(
                    createItem: () => table.NewRow(),
                    addItem: newRow => table.Rows.Add(newRow),
                    removeItem: null,
                    wrappers: ExportHelper.CreateDataTableWrappers(table));
                // Marks all loaded rows as Unchanged, so they don't show up as Added. This runs
                // only when the whole import succeeded.
                table.AcceptChanges();
            }
            finally {
                table.EndLoadData();
            }
        }

        private void ExecuteCore<TItem>(
            Func<TItem> createItem,
            Action<TItem>? addItem,
            Action<TItem>? removeItem,
            IList<IPropertyWrapper<TItem>> wrappers)
        {
            // The row iterators are lazy, so this loop is what actually reads the source and
            // creates, adds and removes items.
            foreach (var item in ReadRowsCore(createItem, removeItem, wrappers)) {
                addItem?.Invoke(item);
            }
        }

        /// <summary>
        /// Konvertiert die eingelesenen Zeilen in Datenobjekte vom Typ <typeparamref name="TItem"/>.
        /// </summary>
        /// <typeparam name="TItem">
        /// Typ der zu erstellenden Datenobjekte.
        /// </typeparam>
        /// <returns>
        /// Enumerable der Datenobjekte.
        /// </returns>
        public IEnumerable<TItem> ReadRows<TItem>()
            where TItem : new()
        {
            // Parameter completion and header detection run at call time. Rows are read only while
            // the result is enumerated, and rejected rows are skipped without side effects.
            return ReadRowsCore(createItem: () => new TItem(), removeItem: null, wrappers: CreateWrappers<TItem>());
        }

        private IEnumerable<TItem> ReadRowsCore<TItem>(
            Func<TItem> createItem,
            Action<TItem>? removeItem,
            IList<IPropertyWrapper<TItem>> wrappers)
        {
            // Runs first so that SheetReader or TextRows is available before the header lookup and
            // the row loops read from the source.
            parameters.CompleteParameters();

            // An empty MemberNames counts like null: no filtering. With {"Name"}, only the wrapper
            // whose MemberName is "Name" is kept.
            if (parameters.MemberNames?.Any() == true) {
                wrappers = wrappers.Where(wrapper => parameters.MemberNames.Contains(wrapper.MemberName)).ToList();
            }

            // An automatic lookup yields only 0 or -1. A value of -1 means "no header": all lines
            // are data, and the wrappers keep their mapping order.
            var headerLineIndex = parameters.HeaderLineIndex ?? GetHeaderLineIndex(wrappers);
            if (headerLineIndex >= 0) {
                wrappers = SortWrappers(wrappers, GetHeaderLineTexts(headerLineIndex));
            }

            switch (parameters.ImportSource) {
                case ExcelImportSource.Excel:
                    return ReadExcelRowsCore<TItem>(createItem, removeItem, wrappers, headerLineIndex);
                case ExcelImportSource.Text:
                    return ReadTextRowsCore<TItem>(createItem, removeItem, wrappers, headerLineIndex);
                default:
                    throw BasicExceptionBuilder.SwitchClauseDefaultError(parameters.ImportSource);
            }
        }

        private IEnumerable<TItem> ReadExcelRowsCore<TItem>(
            Func<TItem> createItem,
            Action<TItem>? removeItem,
            IList<IPropertyWrapper<TItem>> wrappers,
            int headerLineIndex)
        {
            try {
                // Without OnError, a throwing wrapper propagates out of the enumeration and ends
                // the import. With OnError, WriteProperty catches the error and reports it per
                // column.
                Func<IPropertyWrapper<TItem>, ExcelRowReader, TItem, bool> writeFunc =
                    parameters.OnError != null
                    ? WriteProperty
                    : (wrapper, row, item) => {
                        wrapper.Write(row, item);
                        return true;
                    };

                // Skip counts Row elements present in the sheet XML, not sheet row numbers. If the
                // first stored row is row 3, a header index of 0 skips that row.
                foreach (var row in parameters.SheetReader.Rows.Skip(headerLineIndex + 1)) {
                    // Empty rows are dropped before an item is created, so no item is ever added
                    // to the target for them.
                    if (parameters.SkipEmptyRows && row.IsEmpty) continue;

                    var item = createItem();
                    item.Write(lineNumber: row.Index + 1); // sets LineNumber

                    bool isOk = true;
                    foreach (var wrapper in wrappers) {
                        // The &= operator evaluates the right side even after a failure, so every
                        // wrapper still runs and OnError is raised once for each failing column.
                        isOk &= writeFunc(wrapper, row, item);
                    }

                    if (isOk) {
                        yield return item;
                    }
                    else {
                        // For Execute on a collection, the item was added by createItem, so a
                        // rejected row must be removed again here.
                        removeItem?.Invoke(item);
                    }
                }
            }
            finally {
                // Also runs when the caller stops enumerating early, because disposing the
                // iterator executes this finally block.
                parameters.Close();
            }
        }

        private IEnumerable<TItem> ReadTextRowsCore<TItem>(
            Func<TItem> createItem,
            Action<TItem>? removeItem,
            IList<IPropertyWrapper<TItem>> wrappers,
            int headerLineIndex)
        {
            try {
                Func<IPropertyWrapper<TItem>, int, string[], TItem, bool> writeFunc =
                    parameters.OnError != null
                    ? WriteProperty
                    : (wrapper, line, values, item) => {
                        wrapper.Write(values, item);
                        return true;
                    };

                // The counter is incremented before use, so the first data line is numbered
                // headerLineIndex + 2, its 1-based line. With a header at 0 that is 2, and without
                // a header (-1) it is 1. Lines skipped as empty still advance the count.
                int lineNumber = headerLineIndex + 1;
                if (parameters.TextRows != null) {
                    foreach (var textRow in parameters.TextRows.Skip(headerLineIndex + 1)) {
                        // Columns are matched purely by position between tabs. No quoting is
                        // recognised, so a tab inside a value shifts all later columns.
                        var values = textRow.Split('\t');
                        lineNumber++;

                        if (parameters.SkipEmptyRows) {
                            // A blank line splits into a single empty string, so it counts as
                            // empty and is skipped.
                            if (values.All(value => value.IsNullOrEmpty())) continue;
                        }

                        var item = createItem();
                        item.Write(lineNumber: lineNumber); // sets LineNumber

                        bool isOk = true;
                        foreach (var wrapper in wrappers) {
                            isOk &= writeFunc(wrapper, lineNumber, values, item);
                        }

                        if (isOk) {
                            yield return item;
                        }
                        else {
                            removeItem?.Invoke(item);
                        }
                    }
                }
            }
            finally {
                parameters.Close();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "miwi: Exception wird an den Aufrufer hinausgereicht")]
        private bool WriteProperty<TItem>(IPropertyWrapper<TItem> wrapper, ExcelRowReader row, TItem item)
        {
            try {
                wrapper.Write(row, item);
                return true;
            }
            catch (Exception ex) {
                parameters.OnError?.Invoke(row.Index + 1, ex);
                // After reporting the error with the row's 1-based number, the result decides the
                // row's fate. True keeps the row; the failed property keeps whatever value the new
                // item already had. False rejects the row.
                return parameters.ImportErroneousRows;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "miwi: Exception wird an den Aufrufer hinausgereicht")]
        private bool WriteProperty<TItem>(IPropertyWrapper<TItem> wrapper, int lineNumber, string[] values, TItem item)
        {
            try {
                wrapper.Write(values, item);
                return true;
            }
            catch (Exception ex) {
                parameters.OnError?.Invoke(lineNumber, ex);
                return parameters.ImportErroneousRows;
            }
        }

        /// <summary>
        /// Both paths add the item to the collection as soon as it is created. BindingList.AddNew
        /// goes through the list's own add-new handling, and any other collection uses plain Add.
        /// </summary>
        private static Func<TItem> GetCreateItemFunc<TItem>(ICollection<TItem> items)
            where TItem : class, new()
        {
            if (items is BindingList<TItem> bindingList) {
                return bindingList.AddNew;
            }

            return () => AddNew(items);
        }

        private static TItem AddNew<TItem>(ICollection<TItem> items)
            where TItem : class, new()
        {
            var item = new TItem();
            items.Add(item);
            return item;
        }

        private int GetHeaderLineIndex<TItem>(IList<IPropertyWrapper<TItem>> wrappers)
        {
            foreach (var headerLineText in GetHeaderLineTexts(0)) {
                if (wrappers.Any(item => item.DisplayName == headerLineText)) {
                    return 0;
                }
            }

            return -1;
        }
    }
}
