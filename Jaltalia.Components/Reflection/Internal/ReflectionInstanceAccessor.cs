/*
 * Lets dynamic code call methods and read or write properties and fields of one wrapped object,
 * public or not, by resolving each member through reflection on the object's runtime type. Each
 * operation tries the matching member kinds in turn and falls back to the DynamicObject base,
 * which reports failure, so an unknown name surfaces as a binder error at the call site. Disposing
 * the accessor disposes the wrapped object when it is disposable.
 */
#nullable enable

namespace Jaltalia.Reflection.Internal;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Reflection;

internal sealed class ReflectionInstanceAccessor : DynamicObject, IDisposable
{
    /// <summary>
    /// Static members are not reachable, since only instance members are searched.
    /// </summary>
    private const BindingFlags AllMembersFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private readonly object instance;
    private readonly Type accessedType;

    internal ReflectionInstanceAccessor(object instance)
    {
        this.instance = instance ?? throw new ArgumentNullException(nameof(instance));
        // Uses the runtime type, so members declared on a derived type are found.
        accessedType = instance.GetType();
    }

    public override bool TryInvokeMember(InvokeMemberBinder binder, object?[]? args, [MaybeNullWhen(false)] out object? result)
    {
        if (accessedType.TryGetMethodInfo(binder.Name, args, AllMembersFlags, out MethodInfo? method))
        {
            result = ReflectionExtensions.InvokeWithWrap(() => method.Invoke(instance, args));
            return true;
        }

        return base.TryInvokeMember(binder, args, out result);
    }

    public override bool TryGetMember(GetMemberBinder binder, [MaybeNullWhen(false)] out object? result)
    {
        // Properties are tried before fields, so a property hides a field of the same name.
        if (accessedType.TryGetPropertyInfo(binder.Name, AllMembersFlags, out PropertyInfo? property))
        {
            result = ReflectionExtensions.InvokeWithWrap(() => property.GetValue(instance, null));
            return true;
        }

        if (accessedType.TryGetFieldInfo(binder.Name, AllMembersFlags, out FieldInfo? field))
        {
            result = ReflectionExtensions.InvokeWithWrap(() => field.GetValue(instance));
            return true;
        }

        return base.TryGetMember(binder, out result);
    }

    public override bool TrySetMember(SetMemberBinder binder, object? value)
    {
        if (accessedType.TryGetPropertyInfo(binder.Name, AllMembersFlags, out PropertyInfo? property))
        {
            ReflectionExtensions.InvokeWithWrap(() => property.SetValue(instance, value, null));
            return true;
        }

        if (accessedType.TryGetFieldInfo(binder.Name, AllMembersFlags, out FieldInfo? field))
        {
            ReflectionExtensions.InvokeWithWrap(() => field.SetValue(instance, value));
            return true;
        }

        return base.TrySetMember(binder, value);
    }

    public void Dispose()
    {
        (instance as IDisposable)?.Dispose();
    }
}
