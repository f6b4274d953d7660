namespace Jaltalia.Extensions;

public static partial class CertificateExtensions
{
    /// <summary>
    /// Splits "CN=host, O=Company" (or one "DNS Name=host" per line) into key and value pairs; an entry
    /// without '=' is split at its first ':'. No text gives no pairs.
    /// </summary>
    private static IEnumerable<KeyValuePair<string, string>> GetPairs(string? text, char[] separators)
    {
        if (string.IsNullOrEmpty(text))
            yield break;

        foreach (var entry in text!.Split(separators, StringSplitOptions.RemoveEmptyEntries))
        {
            var index = entry.IndexOf('=');
            if (index < 0)
                index = entry.IndexOf(':');
            if (index < 0)
                continue;

            yield return new KeyValuePair<string, string>(entry.Substring(0, index).Trim(), entry.Substring(index + 1).Trim());
        }
    }
}
