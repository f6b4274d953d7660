using System.Collections;
using System.Reflection;

namespace Jaltalia.Runtime.InteropServices.ComInterop;

internal sealed partial class JaltaliaDispatchWrapper
{
    /// <summary>
    /// Values that COM takes as they are (strings, primitives, enums) are not wrapped.
    /// </summary>
    private void ValidateWrappedObject()
    {
        var type = wrappedObject.GetType();
        if (wrappedObject is string || type.IsPrimitive || type.IsEnum)
            throw new ArgumentException(type.FullName, nameof(wrappedObject));
    }

    /// <summary>
    /// Dispatches a late-bound COM call: enumeration (DISPID -4), the default member (DISPID 0, the
    /// wrapped object's text), property get and set, or a method call.
    /// </summary>
    private object? InvokeMemberCore(string name, BindingFlags invokeAttr, object?[]? args)
    {
        if (name == SpecialDispatchAction.GetEnumerator)
            return new Enumerator(((IEnumerable)wrappedObject).GetEnumerator());
        if (name == SpecialDispatchAction.DefaultMember)
            return wrappedObject.ToString();
        if (invokeAttr.HasFlag(BindingFlags.GetProperty) && UnderlyingSystemType.GetProperty(name, accessFlags) != null)
            return GetPropertyValue(name);
        if (invokeAttr.HasFlag(BindingFlags.SetProperty) || invokeAttr.HasFlag(BindingFlags.PutDispProperty))
        {
            SetPropertyValue(name, args?.FirstOrDefault());
            return null;
        }

        return InvokeMethod(name, args);
    }
}
