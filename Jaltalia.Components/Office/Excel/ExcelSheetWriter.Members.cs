namespace Jaltalia.Office.Excel;

public sealed partial class ExcelSheetWriter
{
    /// <summary>
    /// Excel takes at most 31 characters and none of [ ] * ? / \ in a sheet name.
    /// </summary>
    private void ValidateSheetName(string name)
    {
        if (string.IsNullOrEmpty(name) || invalidSheetNameCharacters.IsMatch(name))
            throw new ArgumentException(string.Format(ComponentErrors.SheetNameIsInvalid, name), nameof(name));

        if (name.Length > maxSheetNameLength)
            throw new ArgumentException(ComponentErrors.SheetNameIsTooLong, nameof(name));
    }
}
