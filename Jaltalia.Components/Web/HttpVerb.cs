/*
 * Unparsed is member zero and thus the default; Unknown is separate.
 */
namespace Jaltalia.Web
{
    public enum HttpVerb
    {
        Unparsed,

        Unknown,

        Get,

        Put,

        Head,

        Post,

        Debug,

        Delete
    }
}
