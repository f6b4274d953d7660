/*
 * Kinds of late-bound call: property get or set, method call, enumerator, default member.
 */
namespace Jaltalia.Runtime.InteropServices.ComInterop
{
    internal enum InvokeAction
    {
        GetProperty,

        SetProperty,

        InvokeMethod,

        GetEnumerator,

        DefaultMember
    }
}
