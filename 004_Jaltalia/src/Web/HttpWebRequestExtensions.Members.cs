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
            var encoding = string.IsNullOrEmpty(response.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(response.CharacterSet);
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
