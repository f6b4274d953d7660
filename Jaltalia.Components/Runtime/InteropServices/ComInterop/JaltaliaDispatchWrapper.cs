/*
 * Exposes a .NET object to COM late binding through IReflect. The metadata lookups forward to the
 * wrapped object's runtime type with the caller's binding flags. InvokeMember logs the call and
 * hands the name, flags and arguments to InvokeMemberCore inside LogAndWrapException. The property
 * and method helpers use fixed public-instance flags and pass values through DispatchTypeConverter
 * in both directions: results are converted for IDispatch, and incoming property values are
 * converted to the property's type.
 */
namespace Jaltalia.Runtime.InteropServices.ComInterop
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Reflection;
    using System.Runtime.InteropServices;

    using Jaltalia.Diagnostics;
    using Jaltalia.Reflection;

    [ComVisible(true)]
    [Guid("17A5D38D-023E-4D91-B913-988F24C7E832")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IReflect))]
    [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
    internal sealed partial class JaltaliaDispatchWrapper : IReflect
    {
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(JaltaliaDispatchWrapper));

        // Always access public members using flattened hierarchies on objects implementing the JaltaliaDispatchWrapper.
        private const BindingFlags accessFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;

        private readonly object wrappedObject;

        internal JaltaliaDispatchWrapper(object wrappedObject)
        {
            this.wrappedObject = wrappedObject ?? throw new ArgumentNullException(nameof(wrappedObject));
            // Validation runs before UnderlyingSystemType is assigned, so that property is still
            // null while it runs.
            this.ValidateWrappedObject();
            // This is the runtime type, so every lookup below sees the concrete class of the
            // wrapped object.
            this.UnderlyingSystemType = wrappedObject.GetType();
        }

        /// <summary>
        /// Each metadata method below uses the binding flags the caller passes, unlike the helpers
        /// further down, which always use accessFlags.
        /// </summary>
        public FieldInfo? GetField(string name, BindingFlags bindingAttr)
        {
            return this.UnderlyingSystemType.GetField(name, bindingAttr);
        }

        public FieldInfo[] GetFields(BindingFlags bindingAttr)
        {
            return this.UnderlyingSystemType.GetFields(bindingAttr);
        }

        public MemberInfo[] GetMember(string name, BindingFlags bindingAttr)
        {
            return this.UnderlyingSystemType.GetMember(name, bindingAttr);
        }

        public MemberInfo[] GetMembers(BindingFlags bindingAttr)
        {
            return this.UnderlyingSystemType.GetMembers(bindingAttr);
        }

        public MethodInfo? GetMethod(string name, BindingFlags bindingAttr)
        {
            return this.UnderlyingSystemType.GetMethod(name, bindingAttr);
        }

        public MethodInfo? GetMethod(string name, BindingFlags bindingAttr, Binder binder, Type[] types, ParameterModifier[] modifiers)
        {
            return this.UnderlyingSystemType.GetMethod(name, bindingAttr, binder, types, modifiers);
        }

        public MethodInfo[] GetMethods(BindingFlags bindingAttr)
        {
            return this.UnderlyingSystemType.GetMethods(bindingAttr);
        }

        public PropertyInfo[] GetProperties(BindingFlags bindingAttr)
        {
            return this.UnderlyingSystemType.GetProperties(bindingAttr);
        }

        public PropertyInfo? GetProperty(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
        {
            return this.UnderlyingSystemType.GetProperty(name, bindingAttr, binder, returnType, types, modifiers);
        }

        public PropertyInfo? GetProperty(string name, BindingFlags bindingAttr)
        {
            return this.UnderlyingSystemType.GetProperty(name, bindingAttr);
        }

        public Type UnderlyingSystemType { get; }

        /// <summary>
        /// Only name, invokeAttr and args reach InvokeMemberCore; binder, target, modifiers,
        /// culture and namedParameters are not used.
        /// </summary>
        public object? InvokeMember(string name, BindingFlags invokeAttr, Binder? binder, object? target,
            object?[]? args, ParameterModifier[]? modifiers, CultureInfo? culture, string[]? namedParameters)
        {
            if (logger.IsDebugEnabled)
            {
                // The message is built only when debug logging is on, which keeps the string work
                // off the normal path.
                logger.Debug("Invoke: " + name + " " + invokeAttr.ToString() + " (" + (this.wrappedObject?.ToString()) + ", " + this?.ToString() + ")");
            }

            // Delegate these to the wrapped object.
            return LogAndWrapException(() => this.InvokeMemberCore(name, invokeAttr, args));
        }

        /// <summary>
        /// Every exception is logged at error level and then surfaces as a
        /// TargetInvocationException. A MissingMethodException, for example, is thrown again as the
        /// inner exception of a new TargetInvocationException, while one that already is a
        /// TargetInvocationException is rethrown with throw so its stack trace stays intact.
        /// </summary>
        private static object LogAndWrapException(Func<object?> function)
        {
            try
            {
                object result = function() !;

                if (logger.IsDebugEnabled)
                {
                    logger.Debug("Return: " + result);
                }

                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                if (!(ex is TargetInvocationException))
                {
                    throw new TargetInvocationException(ex);
                }

                throw;
            }
        }

        /// <summary>
        /// Reads a public instance property, searched across the hierarchy, and converts its value
        /// for IDispatch before returning it to the COM caller.
        /// </summary>
        private object GetPropertyValue(string name)
        {
            // We're in late bound world here, so a full reflection search is unavoidable for COM compliance.
            PropertyInfo wrappedMember = this.UnderlyingSystemType.GetPropertyInfo(name, accessFlags);

            // Debug.Assert is compiled only into debug builds, so release builds do not check this
            // here.
            Debug.Assert(wrappedMember != null, "Cannot find the {name} member.");

            return DispatchTypeConverter.ConvertForIDispatch(wrappedMember.GetValue(this.wrappedObject, null));
        }

        private void SetPropertyValue(string name, object? value)
        {
            PropertyInfo wrappedMember = this.UnderlyingSystemType.GetPropertyInfo(name, accessFlags);
            Debug.Assert(wrappedMember != null, "Cannot find the {name} member.");

            // The incoming COM value is converted to the property's declared type before it is
            // assigned.
            object unboxedValue = DispatchTypeConverter.ConvertTo(value, wrappedMember.PropertyType);
            wrappedMember.SetValue(this.wrappedObject, unboxedValue, null);
        }

        /// <summary>
        /// Calls the named method through the Invoke&lt;object&gt; extension with the COM arguments
        /// as they arrive, and converts only the result for IDispatch.
        /// </summary>
        private object InvokeMethod(string methodName, params object?[]? args)
        {
            // We're in late bound world here, so a full reflection search is unavoidable for COM compliance.
            object? result = this.wrappedObject.Invoke<object>(methodName, args)!;
            return DispatchTypeConverter.ConvertForIDispatch(result)!;
        }
    }
}
