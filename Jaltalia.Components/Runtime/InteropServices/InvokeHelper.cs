/*
 * Invokes a named member on a COM proxy, either through the proxy's own dispatch-style
 * InvokeMember or through Type.InvokeMember on a supplied proxy type. The nested interface
 * declares the member set that such a dispatching object exposes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Jaltalia.Runtime.InteropServices
{
    internal static class InvokeHelper
    {
        #region Methods

        /// <summary>
        /// Returns whatever the invoked member returns. If useSimpleInvokeMember is true, or
        /// proxyObject does not implement the nested interface, the call falls through to the
        /// Type-based path.
        /// </summary>
        internal static object InvokeMember(bool useSimpleInvokeMember, object proxyObject, Type proxyType, string name, BindingFlags bindingFlags, object[] parameters)
        {
            if (!useSimpleInvokeMember)
            {
                // The object acts as both the receiver and the target argument; binder, modifiers,
                // culture and named parameters are all passed as null.
                if (proxyObject is IReflect reflect)
                    return reflect.InvokeMember(name, bindingFlags, null, reflect, parameters, null, null, null);
            }

            // ClrSecurityException: ReflectionPermission.MemberAccess
            // Gets thrown when Binder is not null and the type does not have wide open access.
            // For this reason we specify null instead of the default binder.
            return proxyType.InvokeMember(name, bindingFlags, null, proxyObject, parameters, CultureInfo.InvariantCulture);
        }

        #endregion

        /// <summary>
        /// COM-visible interface with a fixed GUID whose members match System.Reflection.IReflect;
        /// within this helper only InvokeMember is ever called.
        /// </summary>
        [ComVisible(true)]
        [Guid("AFBF15E5-C37C-11d2-B88E-00A0C9B471B8")]
        internal interface IReflect
        {
            MethodInfo GetMethod(string name, BindingFlags bindingFlags, Binder binder, Type[] types, ParameterModifier[] modifiers);
            MethodInfo GetMethod(string name, BindingFlags bindingFlags);
            MethodInfo[] GetMethods(BindingFlags bindingFlags);
            FieldInfo GetField(string name, BindingFlags bindingFlags);
            FieldInfo[] GetFields(BindingFlags bindingFlags);
            PropertyInfo GetProperty(string name, BindingFlags bindingFlags);
            PropertyInfo GetProperty(string name, BindingFlags bindingFlags, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers);
            PropertyInfo[] GetProperties(BindingFlags bindingFlags);
            MemberInfo[] GetMember(string name, BindingFlags bindingFlags);
            MemberInfo[] GetMembers(BindingFlags bindingFlags);
            object InvokeMember(String name, BindingFlags bindingFlags, Binder binder, Object target, Object[] args, ParameterModifier[] modifiers, CultureInfo culture, String[] namedParameters);
            Type UnderlyingSystemType { get; }
        }
    }
}
