using DocumentFormat.OpenXml;

namespace Jaltalia.Office.Excel;

public sealed partial class ExcelValidator
{
    private static string? GetString(StringValue? value) => value?.Value;

    /// <summary>
    /// The error message is shown when a title or a message is set.
    /// </summary>
    private void AdjustShowErrorMessage()
        => DataValidation.ShowErrorMessage = !string.IsNullOrEmpty(ErrorTitle) || !string.IsNullOrEmpty(ErrorMessage);
}
