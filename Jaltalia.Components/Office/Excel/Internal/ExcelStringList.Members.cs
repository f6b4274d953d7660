using DocumentFormat.OpenXml.Spreadsheet;

namespace Jaltalia.Office.Excel.Internal;

using Text = DocumentFormat.OpenXml.Spreadsheet.Text;

internal sealed partial class ExcelStringList
{
    /// <summary>
    /// Reads the next <paramref name="count"/> shared string items; the text of an item is the
    /// concatenation of its text runs.
    /// </summary>
    private void Read(int count)
    {
        while (count > 0 && xmlReader.Read())
        {
            if (!xmlReader.IsStartElement || xmlReader.ElementType != typeof(SharedStringItem))
                continue;

            var item = (SharedStringItem)xmlReader.LoadCurrentElement()!;
            list.Add(string.Concat(item.Descendants<Text>().Select(text => text.Text)));
            count--;
        }
    }
}
