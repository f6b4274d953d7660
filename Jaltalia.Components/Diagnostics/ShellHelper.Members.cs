namespace Jaltalia.Diagnostics;

public static partial class ShellHelper
{
    /// <summary>
    /// Completes an address without scheme ("www.example.org") to an http address.
    /// </summary>
    private static Uri CompleteUrl(string url)
        => Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri : new Uri("http://" + url);
}
