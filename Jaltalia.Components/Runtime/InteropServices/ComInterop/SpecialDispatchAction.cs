/*
 * Member names that address a dispatch member by ID: -4 for the enumerator, 0 for default.
 */
namespace Jaltalia.Runtime.InteropServices.ComInterop
{
    internal static class SpecialDispatchAction
    {
        internal const string GetEnumerator = "[DISPID=-4]";

        internal const string DefaultMember = "[DISPID=0]";
    }
}
