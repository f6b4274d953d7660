/*
 * Content-Type header values; TextXml quotes its charset, SoapXml does not, FormUrlEncoded names
 * none.
 */
namespace Jaltalia.Web
{
    public static class HttpContentType
    {
        public const string TextXml = "text/xml;charset=\"utf-8\"";

        public const string SoapXml = "application/soap+xml; charset=utf-8";

        public const string FormUrlEncoded = "application/x-www-form-urlencoded";
    }
}
