using System.Net;
using System.Text;

namespace Jaltalia.Web;

public static partial class HttpWebRequestExtensions
{
    /// <summary>
    /// Reads the whole response body in the encoding the response names (UTF-8 when it names none);
    /// a failure is logged with the address and rethrown.
    /// </summary>
    private static string GetResponseAsString(HttpWebRequest request)
    {
        try
        {
            using var response = (HttpWebResponse)request.GetResponse();
            // CharacterSet reports ISO-8859-1 when the Content-Type names no charset, so it is read only when one is named.
            var charset = response.ContentType?.IndexOf("charset=", StringComparison.OrdinalIgnoreCase) >= 0 ? response.CharacterSet : null;
            var encoding = string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset);
            using var reader = new StreamReader(response.GetResponseStream()!, encoding);
            return reader.ReadToEnd();
        }
        catch (WebException exception)
        {
            logger.Warn(request.RequestUri, exception);
            throw;
        }
    }
}
