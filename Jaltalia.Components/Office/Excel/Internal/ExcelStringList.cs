/*
 * Reads shared strings lazily from the workbook's shared string table through a forward-only
 * OpenXmlReader. The strings read so far are cached in order, and GetString reads only as many
 * more as it needs to reach the requested index. Dispose releases the reader.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Jaltalia.Office.Excel.Internal
{
    internal sealed partial class ExcelStringList : IDisposable
    {
        private readonly OpenXmlReader xmlReader;
        private readonly List<string> list = new List<string>(17);

        public ExcelStringList(ExcelFileReader file)
        {
            xmlReader = OpenXmlReader.Create(file.WorkbookPart.SharedStringTablePart);
        }

        public string GetString(string index)
        {
            // The index is cell text parsed with the invariant culture; text that is not an
            // integer makes int.Parse throw.
            var intIndex = int.Parse(index, CultureInfo.InvariantCulture);

            // With 3 strings cached and index 5 requested, Read is asked for 5 − 3 + 1 = 3 more,
            // so that list[5] exists.
            if (intIndex >= list.Count)
                Read(intIndex - list.Count + 1);

            return list[intIndex];
        }

        public void Dispose()
        {
            xmlReader.Dispose();
        }
    }
}
