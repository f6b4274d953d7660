namespace Jaltalia.Reflection
{
    using Jaltalia.Diagnostics;
    using Jaltalia.Linq;
    using Jaltalia.Serialization;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Provides extended capabilities to work with reflection.
    /// </summary>
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Each entry pairs an assembly simple name with its public key token as lowercase hex.
        /// Only the tokens are used for matching; the names are not compared anywhere in this
        /// class.
        /// </summary>
        private static readonly (string name, string token)[] microsoftAssemblies = new[]
        {
            ("mscorlib", "b77a5c561934e089"),
            ("WindowsBase", "31bf3856ad364e35"),
            ("System.DirectoryServices", "b03f5f7f11d50a3a"),
            ("System.Private.CoreLib", "7cec85d7bea7798e")
        };

        /// <summary>
        /// This initializer reads microsoftAssemblies, so it has to stay textually below that
        /// field. Static field initializers run in declaration order, and moving it above would run
        /// Select over a null array and fail type initialization.
        /// </summary>
        private static readonly ISet<string> microsoftTokens = microsoftAssemblies
            .Select(item => item.token)
            .ToSet();

        /// <summary>
        /// Each pattern includes its leading ", " so removal leaves no dangling separator.
        /// Regex.Replace removes every match, including those inside the bracketed assembly names
        /// of generic type arguments.
        /// </summary>
        private static readonly Regex findAssemblyVersion = new Regex(", Version=\\d+.\\d+.\\d+.\\d+", RegexOptions.Compiled);
        private static readonly Regex findAssemblyCulture = new Regex(", Culture=\\w+", RegexOptions.Compiled);
        private static readonly Regex findAssemblyKeyToken = new Regex(", PublicKeyToken=\\w+", RegexOptions.Compiled);

        /// <summary>
        /// Gets the hexadecimal string representation of the key token for the .NET Standard assemblies.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public const string NetStandardToken = "cc7b13ffcd2ddd51";

        /// <summary>
        /// Static lookups do not add FlattenHierarchy. Inherited statics are reached only because
        /// the Try*Info helpers walk BaseType themselves.
        /// </summary>
        internal const BindingFlags AllStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Walks from the runtime type up to object and returns the first declared match, so a
        /// derived field hides a same-named base field. DeclaredOnly is forced at each level
        /// because GetField without it never returns private fields declared on a base type, and
        /// this walk is how those are found.
        /// </summary>
        internal static bool TryGetFieldInfo(
            this Type type,
            string fieldName,
            BindingFlags flags,
            [MaybeNullWhen(false)] [NotNullWhen(true)] out FieldInfo fieldInfo)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Whatever flags the caller passes, one level is searched at a time. Base levels are
            // covered by the loop, not by reflection's own inheritance handling.
            flags |= BindingFlags.DeclaredOnly;
            for (var typePtr = type; typePtr != null; typePtr = typePtr.BaseType)
            {
                fieldInfo = typePtr.GetField(fieldName, flags);
                if (fieldInfo != null)
                {
                    return true;
                }
            }

            fieldInfo = null;
            return false;
        }

        /// <summary>
        /// Like TryGetFieldInfo, but a missing name throws MissingFieldException carrying the type
        /// name, so a misspelled field surfaces at the call site.
        /// </summary>
        private static FieldInfo GetFieldInfo(Type type, string fieldName, BindingFlags flags)
        {
            if (TryGetFieldInfo(type, fieldName, flags, out var fieldInfo))
            {
                return fieldInfo;
            }

            throw new MissingFieldException(type.ToString(), fieldName);
        }

        /// <summary>
        /// Property counterpart of TryGetFieldInfo. It searches one declared level at a time from
        /// the runtime type upward, so private base properties are found and the most derived
        /// declaration wins.
        /// </summary>
        internal static bool TryGetPropertyInfo(
            this Type type,
            string propertyName,
            BindingFlags flags,
            [MaybeNullWhen(false)] [NotNullWhen(true)] out PropertyInfo propertyInfo)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Keeps GetProperty at a single level. Without DeclaredOnly, a name declared both here
            // and on a base could make GetProperty throw AmbiguousMatchException instead of
            // returning the derived one.
            flags |= BindingFlags.DeclaredOnly;
            for (var typePtr = type; typePtr != null; typePtr = typePtr.BaseType)
            {
                propertyInfo = typePtr.GetProperty(propertyName, flags);
                if (propertyInfo != null)
                {
                    return true;
                }
            }

            propertyInfo = null;
            return false;
        }

        /// <exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static PropertyInfo GetPropertyInfo(this Type type, string propertyName, BindingFlags bindingFlags)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (TryGetPropertyInfo(type, propertyName, bindingFlags, out var propertyInfo))
            {
                return propertyInfo;
            }

            // MissingMemberException is used here, not MissingPropertyException, so callers
            // catching missing properties must catch this base type.
            throw new MissingMemberException(type.ToString(), propertyName);
        }

        /// <summary>
        /// With mustExist false, a missing method yields null instead of throwing. InvokeCore
        /// relies on this through ?.Invoke so that TryInvoke becomes a no-op.
        /// </summary>
        private static MethodInfo GetMethodInfo(Type type, string methodName, bool mustExist, object[] parameters, BindingFlags flags)
        {
            if (TryGetMethodInfo(type, methodName, parameters, flags, out var methodInfo))
            {
                return methodInfo;
            }

            if (mustExist)
            {
                throw new MissingMethodException(type.ToString(), methodName);
            }

            return null;
        }

        internal static MethodInfo GetMethodInfo(this Type type, string methodName, Type[] typeArguments, BindingFlags flags)
        {
            if (TryGetMethodInfo(type, methodName, typeArguments, flags, out var methodInfo))
            {
                return methodInfo;
            }

            // The message renders the requested closed form, e.g. "Convert<Int32, String>". The
            // type argument names are joined with ", ".
            throw new MissingMethodException(type.ToString(), $"{methodName}<{typeArguments.ToString(arg => arg.Name, ", ")}>");
        }

        /// <summary>
        /// Finds a method by name, optionally narrowed by the runtime types of the supplied
        /// arguments, searching declared members from the runtime type up through its bases.
        /// </summary>
        internal static bool TryGetMethodInfo(
            this Type type,
            string methodName,
            object[] parameters,
            BindingFlags flags,
            [MaybeNullWhen(false)] [NotNullWhen(true)] out MethodInfo methodInfo)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            flags |= BindingFlags.DeclaredOnly;
            Type[] parameterTypes = null;
            // Argument types are used only when every argument is non-null, because a null has no
            // runtime type. With a null or empty argument list, or any null element, lookup falls
            // back to name only. GetMethod by name alone throws AmbiguousMatchException when one
            // level declares several overloads of that name.
            if (!parameters.IsNullOrEmpty() &&
                parameters.All(parameter => parameter != null))
            {
                // Matching uses the arguments' runtime types, not declared types. For example,
                // passing a string looks for a parameter list that the binder accepts for
                // typeof(string).
                parameterTypes = parameters.Select(parameter => parameter.GetType()).ToArray();
            }

            for (var typePtr = type; typePtr != null; typePtr = typePtr.BaseType)
            {
                methodInfo = GetMethodInfoCore(typePtr, methodName, flags, parameterTypes);
                if (methodInfo != null)
                {
                    return true;
                }
            }

            methodInfo = null;
            return false;
        }

        /// <summary>
        /// A null parameterTypes selects the name-only GetMethod overload. An empty array would
        /// instead select the overload that matches only parameterless methods.
        /// </summary>
        private static MethodInfo GetMethodInfoCore(this Type type, string methodName, BindingFlags flags, Type[] parameterTypes)
        {
            return parameterTypes == null
                ? type.GetMethod(methodName, flags)
                : type.GetMethod(methodName, flags, null, parameterTypes, null);
        }

        /// <summary>
        /// Resolves a generic method definition by name and type-argument count, then closes it
        /// over typeArguments. Parameter types play no part here.
        /// </summary>
        private static bool TryGetMethodInfo(
            this Type type,
            string methodName,
            Type[] typeArguments,
            BindingFlags flags,
            [MaybeNullWhen(false)] [NotNullWhen(true)] out MethodInfo methodInfo)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Both a null and an empty array are rejected with ArgumentNullException, since no
            // generic method takes zero type arguments.
            if (typeArguments.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(typeArguments));
            }

            flags |= BindingFlags.DeclaredOnly;
            for (var typePtr = type; typePtr != null; typePtr = typePtr.BaseType)
            {
                methodInfo = typePtr.GetMethods(flags)
                    .OneOrDefault(method => Matches(method, methodName, typeArguments));
                if (methodInfo != null)
                {
                    // MakeGenericMethod throws ArgumentException when a type argument violates the
                    // method's constraints. That happens here, before any invocation.
                    methodInfo = methodInfo.MakeGenericMethod(typeArguments);
                    return true;
                }
            }

            methodInfo = null;
            return false;
        }

        /// <summary>
        /// Only generic methods with the same name and the same number of type parameters match.
        /// For example, Foo&lt;T&gt; matches typeArguments of length 1, and Foo&lt;T, U&gt; does
        /// not.
        /// </summary>
        private static bool Matches(MethodInfo method, string methodName, Type[] typeArguments)
        {
            return method.IsGenericMethod &&
                   method.Name == methodName &&
                   method.GetGenericArguments().Length == typeArguments.Length;
        }

        /// <summary>
        /// Reflection wraps anything thrown by the invoked member in TargetInvocationException.
        /// This rethrows what WrapWithInnerException builds from it, so callers deal with the
        /// member's own failure rather than the reflection wrapper. Only that exception type is
        /// intercepted; lookup failures such as MissingFieldException pass through unchanged.
        /// </summary>
        internal static TResult InvokeWithWrap<TResult>(Func<TResult> callback)
        {
            try
            {
                return callback();
            }
            catch (TargetInvocationException exc)
            {
                throw exc.WrapWithInnerException();
            }
        }

        internal static void InvokeWithWrap(Action callback)
        {
            try
            {
                callback();
            }
            catch (TargetInvocationException exc)
            {
                throw exc.WrapWithInnerException();
            }
        }

        /// <summary>
        /// Gets the value of instance’s field specified by name.
        /// </summary>
        /// <typeparam name="TField">The Type of the field value.</typeparam>
        /// <param name="instance">The object instance whose field value to get.</param>
        /// <param name="fieldName">The name of the field to get.</param>
        /// <returns>The value of the named field.</returns>
        public static TField GetFieldValue<TField>(this object instance, string fieldName)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            try
            {
                // When the field holds null and TField is a value type, the cast throws
                // NullReferenceException. A boxed value also has to match TField exactly; for
                // instance, a boxed int cannot be cast to long.
                return (TField)GetFieldInfo(instance.GetType(), fieldName, AllInstance).GetValue(instance);
            }
            catch (TargetInvocationException exc)
            {
                throw exc.WrapWithInnerException();
            }
        }

        /// <summary>
        /// Gets the value of instance’s field specified by name, if it exists.
        /// </summary>
        /// <typeparam name="TField">The Type of the field value.</typeparam>
        /// <param name="instance">The object instance whose field value to get.</param>
        /// <param name="fieldName">The name of the field to get.</param>
        /// <returns>The value of the named field, if it exists; otherwise the default value of the given Type.</returns>
        public static TField GetFieldValueOrDefault<TField>(this object instance, string fieldName)
        {
            return InvokeWithWrap(() => GetFieldValueOrDefaultCore<TField>(instance, fieldName));
        }

        /// <summary>
        /// A field that is missing anywhere in the hierarchy gives default(TField) instead of an
        /// exception. A field that exists but holds a value of another type still fails the cast.
        /// </summary>
        private static TField GetFieldValueOrDefaultCore<TField>(object instance, string fieldName)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            if (!TryGetFieldInfo(instance.GetType(), fieldName, AllInstance, out var fieldInfo))
            {
                return default;
            }

            return (TField)fieldInfo.GetValue(instance);
        }

        /// <summary>
        /// Gets the value of the static field specified by name.
        /// </summary>
        /// <typeparam name="TField">The Type of the field value.</typeparam>
        /// <param name="type">The Type of the static class containing the field whose value to get.</param>
        /// <param name="fieldName">The name of the field to get.</param>
        /// <returns>The value of the specified field.</returns>
        public static TField GetFieldValue<TField>(this Type type, string fieldName)
        {
            return InvokeWithWrap(() => (TField)GetFieldInfo(type, fieldName, AllStatic).GetValue(null));
        }

        /// <summary>
        /// Gets the value of the static field specified by name, if it exists.
        /// </summary>
        /// <typeparam name="TField">The Type of the field value.</typeparam>
        /// <param name="type">The Type of the static class containing the field whose value to get.</param>
        /// <param name="fieldName">The name of the field to get.</param>
        /// <returns>The value of the specified field, if it exists; otherwise the default value of the given Type.</returns>
        public static TField GetFieldValueOrDefault<TField>(this Type type, string fieldName)
        {
            return InvokeWithWrap(() => GetFieldValueOrDefaultCore<TField>(type, fieldName));
        }

        /// <summary>
        /// Static counterpart. Passing null to GetValue is required for static fields, and a null
        /// type throws ArgumentNullException from TryGetFieldInfo.
        /// </summary>
        private static TField GetFieldValueOrDefaultCore<TField>(Type type, string fieldName)
        {
            if (!TryGetFieldInfo(type, fieldName, AllStatic, out var fieldInfo))
            {
                return default;
            }

            return (TField)fieldInfo.GetValue(null);
        }

        /// <summary>
        /// Uses reflection, to find all available fields of the specified Type in the specified instance.
        /// </summary>
        /// <typeparam name="TValue">Type to use for filtering.</typeparam>
        /// <param name="instance">The instance to search.</param>
        /// <returns>Sequence of all fields of the matching type.</returns>
        public static IEnumerable<TValue> GetFieldValuesOfType<TValue>(this object instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // This walks every level, including private fields of base types. Fields whose
            // declared type is assignable to TValue are read, and OfType then drops values that
            // are null at read time. The sequence is lazy, so values are read only when it is
            // enumerated.
            return GetFieldInfos(instance.GetType(), typeof(TValue), recursive: true)
                .Select(field => field.GetValue(instance))
                .OfType<TValue>();
        }

        /// <summary>
        /// Sets the value of a field supported by a given object.
        /// </summary>
        /// <param name="instance">The object instance whose field value to set.</param>
        /// <param name="fieldName">The name of the field to set.</param>
        /// <param name="newValue">The new value set for the specified field.</param>
        public static void SetFieldValue(this object instance, string fieldName, object newValue)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            try
            {
                // FieldInfo.SetValue converts nothing beyond what reflection allows. A value of an
                // incompatible type throws ArgumentException, which is not unwrapped here.
                GetFieldInfo(instance.GetType(), fieldName, AllInstance).SetValue(instance, newValue);
            }
            catch (TargetInvocationException exc)
            {
                throw exc.WrapWithInnerException();
            }
        }

        /// <summary>
        /// Sets the value of the specified static field.
        /// </summary>
        /// <param name="type">The Type of the static class containing the field whose value to set.</param>
        /// <param name="fieldName">The name of the field to set.</param>
        /// <param name="newValue">The new value set for the specified field.</param>
        public static void SetFieldValue(this Type type, string fieldName, object newValue)
        {
            // A static field is set on the type itself, hence the null target. The field's
            // declaring type is found by walking BaseType from the given type.
            InvokeWithWrap(() =>
                GetFieldInfo(type, fieldName, AllStatic).SetValue(null, newValue));
        }

        /// <summary>
        /// Gets the value of the property supported by the given instance.
        /// </summary>
        /// <typeparam name="TProperty">The Type of the property value.</typeparam>
        /// <param name="instance">The object instance whose property value to get.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>The value of the specified property.</returns>
        public static TProperty GetPropertyValue<TProperty>(this object instance, string propertyName)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // Indexers are not supported here: GetValue with null index arguments fails on a
            // property that takes parameters.
            return InvokeWithWrap(() =>
                (TProperty)GetPropertyInfo(instance.GetType(), propertyName, AllInstance).GetValue(instance, null));
        }

        /// <summary>
        /// Gets the value of the property supported by the given instance, if it exists.
        /// </summary>
        /// <typeparam name="TProperty">The Type of the property value.</typeparam>
        /// <param name="instance">The object instance whose property value to get.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>The value of the specified property, if it exists; otherwise the default value of the given Type.</returns>
        public static TProperty GetPropertyValueOrDefault<TProperty>(this object instance, string propertyName)
        {
            return InvokeWithWrap(() => GetPropertyValueOrDefaultCore<TProperty>(instance, propertyName));
        }

        /// <summary>
        /// A property missing anywhere in the hierarchy gives default(TProperty). A property that
        /// exists but whose getter throws still surfaces that exception, unwrapped by
        /// InvokeWithWrap.
        /// </summary>
        private static TProperty GetPropertyValueOrDefaultCore<TProperty>(object instance, string propertyName)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            if (!TryGetPropertyInfo(instance.GetType(), propertyName, AllInstance, out var propertyInfo))
            {
                return default;
            }

            return (TProperty)propertyInfo.GetValue(instance, null);
        }

        /// <summary>
        /// Sets the value of a property supported by a given object.
        /// </summary>
        /// <typeparam name="TProperty">The Type of the property value.</typeparam>
        /// <param name="instance">The object instance whose property value to set.</param>
        /// <param name="propertyName">The name of the property to set.</param>
        /// <param name="value">The value to set.</param>
        public static void SetPropertyValue<TProperty>(this object instance, string propertyName, TProperty value)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            InvokeWithWrap(() =>
                SetPropertyValueCore(instance, propertyName, value));
        }

        /// <summary>
        /// The value passes through RevisePropertyValue, so a string can be assigned to an enum
        /// property. Apart from that, the value must already fit the property type.
        /// </summary>
        private static void SetPropertyValueCore<TProperty>(object instance, string propertyName, TProperty value)
        {
            var propertyInfo = GetPropertyInfo(instance.GetType(), propertyName, AllInstance);
            propertyInfo.SetValue(instance, RevisePropertyValue(propertyInfo, value), null);
        }

        /// <summary>
        /// Converts a string into the target enum when the property is an enum, or a Nullable of
        /// one. For example, "Red" assigned to a Color? property becomes Color.Red. Enum.Parse here
        /// is case-sensitive and also accepts numeric text and comma-separated flag names. Text
        /// that matches no member throws ArgumentException. Every other value, including null,
        /// passes through unchanged.
        /// </summary>
        private static object RevisePropertyValue(PropertyInfo property, object value)
        {
            if (value is string str)
            {
                // The Nullable unwrap makes enum parsing work for both Color and Color?
                // properties. Without it, a Nullable<Color> is not IsEnum and the raw string would
                // reach SetValue.
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (type.IsEnum)
                {
                    return Enum.Parse(type, str);
                }
            }

            return value;
        }

        /// <summary>
        /// Attempts to set the value of a property supported by a given object.
        /// </summary>
        /// <typeparam name="TProperty">The Type of the property value.</typeparam>
        /// <param name="instance">The object instance whose property value to set.</param>
        /// <param name="propertyName">The name of the property to set.</param>
        /// <param name="value">The value to set.</param>
        /// <returns>Returns a value indicating whether the specified property can be assigned.</returns>
        public static bool TrySetPropertyValue<TProperty>(this object instance, string propertyName, TProperty value)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            return InvokeWithWrap(() =>
                TrySetPropertyValueCore(instance, propertyName, value));
        }

        /// <summary>
        /// Returns false, without throwing, when the property is missing or has no setter. A
        /// property that exists and is writable but gets an unconvertible value still throws.
        /// </summary>
        private static bool TrySetPropertyValueCore<TProperty>(this object instance, string propertyName, TProperty value)
        {
            // CanWrite is true even for a private setter, so private setters are assigned as well.
            var exists = TryGetPropertyInfo(instance.GetType(), propertyName, AllInstance, out var propertyInfo) &&
                   propertyInfo.CanWrite;
            if (exists)
            {
                propertyInfo.SetValue(instance, RevisePropertyValue(propertyInfo, value), null);
            }

            return exists;
        }

        /// <summary>
        /// Gets the value of the static property specified by name.
        /// </summary>
        /// <typeparam name="TProperty">The Type of the property value.</typeparam>
        /// <param name="type">The Type of the static class containing the static
        /// property whose value to get.</param>
        /// <param name="propertyName">The name of the property whose value to get.</param>
        /// <returns>The value of the specified property.</returns>
        public static TProperty GetPropertyValue<TProperty>(this Type type, string propertyName)
        {
            return InvokeWithWrap(() =>
                (TProperty)GetPropertyInfo(type, propertyName, AllStatic).GetValue(null, null));
        }

        /// <summary>
        /// Gets the value of the static property specified by name.
        /// </summary>
        /// <typeparam name="TProperty">The Type of the property value.</typeparam>
        /// <param name="type">The Type of the static class containing the static
        /// property whose value to get.</param>
        /// <param name="propertyName">The name of the property whose value to get.</param>
        /// <returns>The value of the specified property, if it exists; otherwise the default value of the given Type.</returns>
        public static TProperty GetPropertyValueOrDefault<TProperty>(this Type type, string propertyName)
        {
            return InvokeWithWrap(() => GetPropertyValueOrDefaultCore<TProperty>(type, propertyName));
        }

        private static TProperty GetPropertyValueOrDefaultCore<TProperty>(Type type, string propertyName)
        {
            if (!TryGetPropertyInfo(type, propertyName, AllStatic, out var propertyInfo))
            {
                return default;
            }

            return (TProperty)propertyInfo.GetValue(null, null);
        }

        /// <summary>
        /// Sets the value of the specified static property.
        /// </summary>
        /// <param name="type">The Type of the static class containing the static
        /// property whose value to set.</param>
        /// <param name="propertyName">The name of the property whose value to set.</param>
        /// <param name="value">The value to set.</param>
        public static void SetPropertyValue<TProperty>(this Type type, string propertyName, TProperty value)
        {
            // Unlike the instance setter, no RevisePropertyValue step is applied here. A string is
            // not parsed into an enum for static properties.
            InvokeWithWrap(() =>
                GetPropertyInfo(type, propertyName, AllStatic).SetValue(null, value, null));
        }

        /// <summary>
        /// Invokes the specified method on the given instance with the specified parameters.
        /// </summary>
        /// <typeparam name="TResult">The Type of the return value of the method being invoked.</typeparam>
        /// <param name="instance">The object whose method to attempt to call.</param>
        /// <param name="methodName">The name of the method to call.</param>
        /// <param name="parameters">The method parameters.</param>
        /// <returns>The return value of the method being invoked.</returns>
        public static TResult Invoke<TResult>(this object instance, string methodName, params object[] parameters)
        {
            return InvokeCore<TResult>(instance, methodName, true, parameters);
        }

        /// <summary>
        /// Attempts to invoke the specified method on the given instance with the specified parameters.
        /// </summary>
        /// <typeparam name="TResult">The Type of the return value of the method being invoked.</typeparam>
        /// <param name="instance">The object whose method to attempt to call.</param>
        /// <param name="methodName">The name of the method to call.</param>
        /// <param name="parameters">The method parameters.</param>
        /// <returns>The return value of the method being invoked.</returns>
        public static TResult TryInvoke<TResult>(this object instance, string methodName, params object[] parameters)
        {
            return InvokeCore<TResult>(instance, methodName, false, parameters);
        }

        /// <summary>
        /// Shared by Invoke and TryInvoke. mustExist decides whether a missing method throws
        /// MissingMethodException or turns the call into a no-op returning default(TResult).
        /// </summary>
        private static TResult InvokeCore<TResult>(this object instance, string methodName, bool mustExist, params object[] parameters)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            try
            {
                var result = GetMethodInfo(instance.GetType(), methodName, mustExist, parameters, AllInstance)
                    ?.Invoke(instance, parameters);
                // A null result, from a void method, a missing method, or a method returning null,
                // becomes default(TResult). This avoids the NullReferenceException a direct cast
                // would throw for a value-type TResult. Non-null results must match TResult
                // exactly.
                return result == null ? default : (TResult)result;
            }
            catch (TargetInvocationException exc)
            {
                throw exc.WrapWithInnerException();
            }
        }

        /// <summary>
        /// Invokes the specified method on the given instance with the given parameters.
        /// </summary>
        /// <param name="instance">The object whose method to call.</param>
        /// <param name="methodName">The name of the method to call.</param>
        /// <param name="parameters">The method invocation parameters.</param>
        public static void Invoke(this object instance, string methodName, params object[] parameters)
        {
            // The return value is discarded; object is used as TResult so any return type casts.
            Invoke<object>(instance, methodName, parameters);
        }

        /// <summary>
        /// Attempts to invoke the specified method on the given instance with the given parameters.
        /// </summary>
        /// <param name="instance">The object whose method to attempt to call.</param>
        /// <param name="methodName">The name of the method to call.</param>
        /// <param name="parameters">The method invocation parameters.</param>
        public static void TryInvoke(this object instance, string methodName, params object[] parameters)
        {
            TryInvoke<object>(instance, methodName, parameters);
        }

        /// <summary>
        /// Invokes the specified static method of the given Type with the given parameters,
        /// using reflection.
        /// </summary>
        /// <typeparam name="TResult">The Type of the return value of the method being invoked.</typeparam>
        /// <param name="type">The Type of the static class containing the static
        /// method to invoke.</param>
        /// <param name="methodName">The name of the method to call.</param>
        /// <param name="parameters">The method invocation parameters.</param>
        /// <returns>The return value of the method being invoked.</returns>
        public static TResult Invoke<TResult>(this Type type, string methodName, params object[] parameters)
        {
            // The static path casts the result directly. A void method therefore yields null,
            // which is fine for reference types but throws for a value-type TResult.
            return InvokeWithWrap(() =>
                (TResult)GetMethodInfo(type, methodName, true, parameters, AllStatic)
                    .Invoke(null, parameters));
        }

        /// <summary>
        /// Invokes the specified generic method on the given instance with the specified parameters.
        /// </summary>
        /// <typeparam name="TResult">The Type of the return value of the method being invoked.</typeparam>
        /// <param name="instance">The object whose method to attempt to call.</param>
        /// <param name="methodName">The name of the method to call.</param>
        /// <param name="typeArguments">Type arguments of the method signature.</param>
        /// <param name="parameters">The method parameters.</param>
        /// <returns>The return value of the method being invoked.</returns>
        public static TResult InvokeGeneric<TResult>(this object instance, string methodName, Type[] typeArguments, params object[] parameters)
        {
            // The closed generic method is invoked with parameters as given. Argument count and
            // types are checked only by MethodInfo.Invoke, which throws ArgumentException or
            // TargetParameterCountException on a mismatch.
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            return InvokeWithWrap(() =>
                (TResult)GetMethodInfo(instance.GetType(), methodName, typeArguments, AllInstance)
                    .Invoke(instance, parameters));
        }

        /// <exclude/>
        public static void InvokeGeneric(this object instance, string methodName, Type[] typeArguments, params object[] parameters)
        {
            InvokeGeneric<object>(instance, methodName, typeArguments, parameters);
        }

        /// <summary>
        /// Invokes the specified method of the given Type with the given parameters, using reflection.
        /// </summary>
        /// <param name="type">The Type of the static class containing the static
        /// method to invoke.</param>
        /// <param name="methodName">The name of the method to call.</param>
        /// <param name="parameters">The method invocation parameters.</param>
        public static void Invoke(this Type type, string methodName, params object[] parameters)
        {
            Invoke<object>(type, methodName, parameters);
        }

        /// <summary>
        /// Invokes the specified generic method of the given Type with the given parameters,
        /// using reflection.
        /// </summary>
        /// <typeparam name="TResult">The Type of the return value of the method being invoked.</typeparam>
        /// <param name="type">The Type of the static class containing the static
        /// method to invoke.</param>
        /// <param name="methodName">The name of the method to call.</param>
        /// <param name="typeArguments">Type arguments of the method signature.</param>
        /// <param name="parameters">The method invocation parameters.</param>
        /// <returns>The return value of the method being invoked.</returns>
        public static TResult InvokeGeneric<TResult>(this Type type, string methodName, Type[] typeArguments, params object[] parameters)
        {
            return InvokeWithWrap(() =>
                (TResult)GetMethodInfo(type, methodName, typeArguments, AllStatic)
                    .Invoke(null, parameters));
        }

        /// <exclude/>
        public static void InvokeGeneric(this Type type, string methodName, Type[] typeArguments, params object[] parameters)
        {
            InvokeGeneric<object>(type, methodName, typeArguments, parameters);
        }

        /// <summary>
        /// Invokes the specified method of the given instance with the given parameters.
        /// </summary>
        /// <typeparam name="TResult">The Type of the return value of the method being invoked.</typeparam>
        /// <typeparam name="TInterface">
        /// The interface that a specified class is implementing. That class contains the method to be called.</typeparam>
        /// <typeparam name="TImplementingClass">The class that implements the TInterface.</typeparam>
        /// <param name="instance">The class instance whose method to call.</param>
        /// <param name="methodName">The name of the method to call.</param>
        /// <param name="parameters">The method invocation parameters.</param>
        /// <returns>The return value of the method being invoked.</returns>
        public static TResult Invoke<TResult, TInterface, TImplementingClass>(this TImplementingClass instance, string methodName, params object[] parameters)
            where TImplementingClass : class, TInterface
        {
            // Locates the implementation of an interface member through the interface map of the
            // static type TImplementingClass, not the runtime type of instance.
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            //Get an interface map of TInterface over the type of TImplementingClass
            var interfaceMap = typeof(TImplementingClass).GetInterfaceMap(typeof(TInterface));

            //Prepare the name of the method we are going to retrieve:
            methodName = typeof(TInterface).FullName + "." + methodName;

            //Get the list of target methods:
            var method = interfaceMap.TargetMethods.FirstOrDefault(targetMethod => targetMethod.Name == methodName);

            // The name looked up is "Namespace.Interface.Method", which is how explicit interface
            // implementations are named. An implicit implementation is named just "Method", so it
            // is not found by this search and leads to this exception.
            if (method == null)
            {
                throw new MissingMethodException(typeof(TImplementingClass).ToString(), methodName);
            }

            try
            {
                return (TResult)method.Invoke(instance, parameters);
            }
            catch (TargetInvocationException exc)
            {
                throw exc.WrapWithInnerException();
            }
        }

        /// <summary>
        /// Invokes the specified method of the given instance with the given parameters.
        /// </summary>
        /// <typeparam name="TInterface">
        /// The interface that a specified class is implementing. That class contains the method to be called.</typeparam>
        /// <typeparam name="TImplementingClass">The class that implements the TInterface.</typeparam>
        /// <param name="instance">The class instance whose method to call.</param>
        /// <param name="methodName">The name of the method to call.</param>
        /// <param name="parameters">The method invocation parameters.</param>
        public static void Invoke<TInterface, TImplementingClass>(this TImplementingClass instance, string methodName, params object[] parameters)
            where TImplementingClass : class, TInterface
        {
            Invoke<object, TInterface, TImplementingClass>(instance, methodName, parameters);
        }

        /// <summary>
        /// Returns a sequence of custom attributes by their Type.
        /// </summary>
        /// <typeparam name="TAttribute">Attribute Type to retrieve.</typeparam>
        /// <param name="attributeProvider">Object to search.</param>
        /// <param name="inherit"><b>true</b> to search this member's inheritance chain to find the attributes; otherwise, <b>false</b>.
        /// This parameter is ignored for properties and events.</param>
        /// <returns>A sequence of custom attributes applied to this member, or a sequence with zero elements
        /// if no attributes of the given Type have been defined.</returns>
        public static IEnumerable<TAttribute> GetCustomAttributes<TAttribute>(this ICustomAttributeProvider attributeProvider, bool inherit)
            where TAttribute : Attribute
        {
            if (attributeProvider == null)
            {
                throw new ArgumentNullException(nameof(attributeProvider));
            }

            // Cast<TAttribute> is needed because GetCustomAttributes returns object[]. The filter
            // by typeof(TAttribute) guarantees every element casts.
            return attributeProvider.GetCustomAttributes(typeof(TAttribute), inherit).Cast<TAttribute>();
        }

        /// <summary>
        /// Gets the 'light' version of an assembly qualified name of the given type
        /// that contains only the type name and assembly name.
        /// </summary>
        /// <param name="type">The type to process.</param>
        /// <returns>The assembly qualified name containing only the type and assembly names.</returns>
        public static string GetAssemblyQualifiedNameLight(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            return type.AssemblyQualifiedName
                .Remove(findAssemblyVersion)
                .Remove(findAssemblyCulture)
                .Remove(findAssemblyKeyToken);
        }

        private static string Remove(this string value, Regex regex)
        {
            return regex.Replace(value, string.Empty);
        }

        /// <summary>
        /// Determines whether a given <see cref="AssemblyName"/> instance corresponds
        /// to a Microsoft .NET assembly, whether built-in or third-party.
        /// </summary>
        /// <param name="assemblyName">The assembly name to check.</param>
        /// <returns>True, if the assembly name represents a .NET assembly; otherwise false.</returns>
        public static bool IsMicrosoftAssembly(this AssemblyName assemblyName)
        {
            // Classifies an assembly as platform-supplied by public key token first, then by name
            // prefix. The order of the checks below decides the result for the shared netstandard
            // token.
            if (assemblyName == null)
            {
                throw new ArgumentNullException(nameof(assemblyName));
            }

            // The token is rendered as lowercase hex so it compares with the literal entries. An
            // unsigned assembly gives an empty token, which IsMicrosoftToken rejects.
            var token = assemblyName.GetPublicKeyToken().ToHexString();
            // Any name starting with "Microsoft" counts regardless of token, so an unsigned
            // assembly with such a name is classified as Microsoft as well.
            if (token.IsMicrosoftToken() ||
                assemblyName.StartsWith("Microsoft"))
                return true;

            // The netstandard facade and System.ValueTuple count only when they carry
            // NetStandardToken.
            if (assemblyName.Name == "netstandard" ||
                assemblyName.Name == "System.ValueTuple")
            {
                if (token == NetStandardToken)
                    return true;
            }

            // Other "System*" names count unless they carry NetStandardToken. That token is
            // reserved for the two names accepted above, so for example "System.Foo" signed with
            // it returns false.
            return assemblyName.StartsWith("System") &&
                token != NetStandardToken;
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive: "system.Foo" does not match "System". A
        /// null Name gives false instead of throwing.
        /// </summary>
        private static bool StartsWith(this AssemblyName assemblyName, string value)
        {
            return assemblyName.Name?.StartsWith(value, StringComparison.Ordinal) ?? false;
        }

        /// <summary>
        /// Determines whether a given <see cref="Assembly"/> instance corresponds
        /// to a Microsoft .NET assembly, whether built-in or third-party.
        /// </summary>
        /// <param name="assembly">The assembly to check.</param>
        /// <returns>True, if the assembly name represents a .NET assembly; otherwise false.</returns>
        public static bool IsMicrosoftAssembly(this Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            return assembly.GetName().IsMicrosoftAssembly();
        }

        /// <exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool IsMicrosoftToken(this string token)
        {
            // Membership is exact and case-sensitive, so callers must pass the lowercase hex
            // produced by ToHexString.
            return !token.IsNullOrEmpty() && microsoftTokens.Contains(token);
        }

        /// <exclude/>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string ToHexString(this byte[] token)
        {
            // BitConverter gives dash-separated uppercase pairs, e.g. "0A-1B-2C", which become
            // "0a1b2c". A null or empty token gives an empty string.
            return token.IsNullOrEmpty()
                ? string.Empty
                : BitConverter.ToString(token).Replace("-", "", StringComparison.Ordinal).ToLowerInvariant();
        }

        /// <summary>
        /// Determines whether a given <see cref="Assembly"/> instance corresponds
        /// to a resource assembly.
        /// </summary>
        /// <param name="assemblyName">The assembly name to check.</param>
        /// <returns>True, if the <see cref="Assembly"/> instance is a resource assembly; otherwise false.</returns>
        public static bool IsResourceAssembly(this AssemblyName assemblyName)
        {
            if (assemblyName == null)
            {
                throw new ArgumentNullException(nameof(assemblyName));
            }

            // Satellite resource assemblies are recognised by a ".resources" suffix in any letter
            // case, e.g. "MyApp.resources".
            return assemblyName.Name?.EndsWith(".resources", StringComparison.OrdinalIgnoreCase) ?? false;
        }

        /// <summary>
        /// Determines whether a given <see cref="Assembly"/> instance corresponds
        /// to a resource assembly.
        /// </summary>
        /// <param name="assembly">The assembly to check.</param>
        /// <returns>True, if the <see cref="Assembly"/> instance is a resource assembly; otherwise false.</returns>
        public static bool IsResourceAssembly(this Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            return assembly.GetName().IsResourceAssembly();
        }

        /// <summary>
        /// Gets the default namespace or the name of an assembly.
        /// </summary>
        /// <param name="assembly">The assembly to query.</param>
        /// <returns>The default namespace if the <see cref="AssemblyDefaultNamespaceAttribute"/>
        /// is defined; otherwise the name of the <paramref name="assembly"/>.</returns>
        public static string GetDefaultNamespace(this Assembly assembly)
        {
            // Without the attribute, the module's scope name minus its extension is used, e.g.
            // "MyApp.dll" gives "MyApp".
            var rootNamespace = assembly.GetCustomAttributes<AssemblyDefaultNamespaceAttribute>(false).FirstOrDefault();
            return rootNamespace == null
                ? Path.GetFileNameWithoutExtension(assembly.ManifestModule.ScopeName)
                : rootNamespace.DefaultNamespace;
        }

        /// <summary>
        /// Gets the file version of the given assembly.
        /// </summary>
        /// <param name="assembly">The assembly to query.</param>
        /// <returns>Retrieved file version.</returns>
        public static Version GetFileVersion(this Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            // This reads the Win32 file version of the file at Location, which can differ from the
            // assembly version. The four parts map directly to major.minor.build.revision.
            var versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            return new Version(versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart, versionInfo.FilePrivatePart);
        }

        /// <summary>
        /// Enumerates all fields of the specified Type.
        /// </summary>
        /// <param name="type">The source <see cref="Type"/> containing the members to enumerate.</param>
        /// <param name="fieldType"><see cref="Type"/> of fields to enumerate.</param>
        /// <param name="recursive"><b>false</b> to only list the fields that the specified type declares; 
        /// otherwise <b>true</b> to include the inherited fields, as well.</param>
        /// <returns>An sequence of <see cref="FieldInfo"/> instances indicating fields
        /// matching the supplied criteria.</returns>
        public static IEnumerable<FieldInfo> GetFieldInfos(this Type type, Type fieldType, bool recursive = false)
        {
            // Returns fields whose declared type is assignable to fieldType. Passing
            // typeof(object) therefore lists every field.
            return GetMemberInfosCore(type, fieldType, recursive,
                (t, flags) => t.GetFields(flags),
                member => member.FieldType);
        }

        /// <summary>
        /// Enumerates all properties of the specified Type.
        /// </summary>
        /// <param name="type">The source <see cref="Type"/> containing the members to enumerate.</param>
        /// <param name="propertyType"><see cref="Type"/> of properties to enumerate.</param>
        /// <param name="recursive"><b>false</b> to only list the properties that the specified type declares; 
        /// otherwise <b>true</b> to include the inherited properties, as well.</param>
        /// <returns>An sequence of <see cref="PropertyInfo"/> instances indicating properties
        /// matching the supplied criteria.</returns>
        public static IEnumerable<PropertyInfo> GetPropertyInfos(this Type type, Type propertyType, bool recursive = false)
        {
            return GetMemberInfosCore(type, propertyType, recursive,
                (t, flags) => t.GetProperties(flags),
                member => member.PropertyType);
        }

        /// <summary>
        /// Enumerates all fields and properties of the specified Type.
        /// </summary>
        /// <param name="type">The source <see cref="Type"/> containing the members to enumerate.</param>
        /// <param name="memberType"><see cref="Type"/> of members to enumerate.</param>
        /// <param name="recursive"><b>false</b> to only list the members that the specified type declares; 
        /// otherwise <b>true</b> to include the inherited members, as well.</param>
        /// <returns>An sequence of <see cref="PropertyInfo"/> instances indicating properties
        /// matching the supplied criteria.</returns>
        public static IEnumerable<MemberInfo> GetMemberInfos(this Type type, Type memberType, bool recursive = false)
        {
            // Properties come first, then fields, each filtered and walked by the same rules as
            // GetPropertyInfos and GetFieldInfos.
            return type.GetPropertyInfos(memberType, recursive)
                .Concat<MemberInfo>(type.GetFieldInfos(memberType, recursive));
        }

        /// <summary>
        /// Non-recursive mode omits DeclaredOnly, so reflection itself includes inherited public
        /// and protected members but not private members of base types. Recursive mode lists each
        /// level's declared members, private ones included, then recurses into BaseType. The result
        /// is ordered most-derived first, and every member appears at the level that declares it.
        /// </summary>
        private static IEnumerable<TMemberInfo> GetMemberInfosCore<TMemberInfo>(
            this Type type, Type memberType, bool recursive,
            Func<Type, BindingFlags, IEnumerable<TMemberInfo>> getMembers,
            Func<TMemberInfo, Type> getMemberType)
            where TMemberInfo : MemberInfo
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (memberType == null)
            {
                throw new ArgumentNullException(nameof(memberType));
            }

            // Only instance members are listed; statics are never included.
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            if (recursive)
            {
                flags |= BindingFlags.DeclaredOnly;
            }

            var properties = getMembers(type, flags)
                .Where(memberInfo => memberType.IsAssignableFrom(getMemberType(memberInfo)));
            if (recursive && type.BaseType != null)
            {
                // The concatenation is lazy. Base levels are reflected only as the sequence is
                // enumerated, and the chain ends at object, whose BaseType is null.
                properties = properties.Concat(type.BaseType.GetMemberInfosCore(memberType, true, getMembers, getMemberType));
            }

            return properties;
        }

        /// <summary>
        /// Output all properties of the specified object.
        /// </summary>
        /// <param name="instance">The object instance whose property value to list.</param>
        /// <returns>A sequence of string messages containing the contents of the specified object.</returns>
        public static IEnumerable<string> DumpPropertyValues(this object instance)
        {
            // A null instance yields the single line "<null>". Otherwise the output is a header
            // line with the type name, followed by one "Name = value" line per instance property
            // from every level of the hierarchy.
            return instance == null
                ? Enumerable.Repeat("<null>", 1)
                : new[]
                {
                    "==============================================================",
                    instance.GetType().Name,
                    "=============================================================="
                }.Concat(instance.GetType().GetPropertyInfos(typeof(object), recursive: true)
                    .Select(member => GetMemberValueString(member, instance)));
        }

        /// <summary>
        /// Any exception from reading the property, such as a throwing getter or an indexer needing
        /// arguments, becomes the line's text. One bad property therefore does not stop the rest of
        /// the dump.
        /// </summary>
        private static string GetMemberValueString(PropertyInfo member, object instance)
        {
            try
            {
                return $"{member.Name} = {StringConvert.ToString(member.GetValue(instance))}";
            }
            catch (Exception exc)
            {
                return $"{member.Name} = {exc.Message}";
            }
        }

        /// <summary>
        /// Creates the TDelegate (Type of Delegate) from the specified System.Reflection.MethodInfo instance.
        /// </summary>
        /// <typeparam name="TDelegate">The type of delegate to create.</typeparam>
        /// <param name="methodInfo">The MethodInfo instance.</param>
        /// <returns>The delegate.</returns>
        public static TDelegate CreateDelegate<TDelegate>(this MethodInfo methodInfo)
            where TDelegate : Delegate
        {
            if (methodInfo == null)
            {
                throw new ArgumentNullException(nameof(methodInfo));
            }

            // With throwOnBindFailure set to true, a signature that does not fit TDelegate throws
            // ArgumentException instead of returning null, so the cast never sees null.
            return (TDelegate)Delegate.CreateDelegate(typeof(TDelegate), methodInfo, true);
        }

        /// <summary>
        /// Creates the TDelegate (Type of Delegate) from the specified System.Reflection.MethodInfo instance.
        /// </summary>
        /// <typeparam name="TDelegate">The type of delegate to create.</typeparam>
        /// <param name="methodInfo">The MethodInfo instance.</param>
        /// <param name="target">Instance bound to this MethodInfo.</param>
        /// <returns>The delegate.</returns>
        public static TDelegate CreateDelegate<TDelegate>(this MethodInfo methodInfo, object target)
            where TDelegate : Delegate
        {
            if (methodInfo == null)
            {
                throw new ArgumentNullException(nameof(methodInfo));
            }

            // The target is bound as the first argument. It must be an instance of the method's
            // declaring type for instance methods, or it is passed as the first parameter for a
            // static method, as Delegate.CreateDelegate allows.
            return (TDelegate)Delegate.CreateDelegate(typeof(TDelegate), target, methodInfo, true);
        }

        /// <summary>
        /// Gets the element type of the given Type instance.
        /// </summary>
        /// <param name="propertyType">The Type instance.</param>
        /// <returns>Element type of the given property Type.</returns>
        public static Type GetElementType(Type propertyType)
        {
            if (propertyType == null)
            {
                throw new ArgumentNullException(nameof(propertyType));
            }

            // String is enumerable over char but is treated as a scalar here. So are all
            // non-enumerable types; both are returned unchanged.
            if (propertyType == typeof(string) ||
                !typeof(IEnumerable).IsAssignableFrom(propertyType))
            {
                return propertyType;
            }

            if (propertyType.IsArray)
            {
                return propertyType.GetElementType();
            }

            // For non-array collections, the first IEnumerable<T> interface found supplies T. For
            // example, List<int> gives int and Dictionary<K, V> gives KeyValuePair<K, V>. A
            // collection implementing only the non-generic IEnumerable gives object.
            var enumerableType = IsGenericEnumerable(propertyType)
                ? propertyType
                : propertyType.GetInterfaces().FirstOrDefault(IsGenericEnumerable);
            return enumerableType == null ? typeof(object) : enumerableType.GetGenericArguments()[0];
        }

        private static bool IsGenericEnumerable(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>);
        }

        /// <summary>
        /// Determines whether the given object has at least one property.
        /// </summary>
        /// <param name="instance">The object instance to verify.</param>
        /// <returns><b>true</b> if there is at least one property specified;
        /// otherwise <b>false</b>.</returns>
        public static bool IsAnyPropertyGiven(this object instance)
        {
            // Only public instance properties that are readable, writable and browsable are
            // considered. Any value-type property always counts as given, since its boxed value is
            // never null. A null instance gives false.
            return instance != null && instance.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Any(property => IsRelevant(property) && HasValue(instance, property));
        }

        private static bool IsRelevant(PropertyInfo property)
        {
            return property.CanRead && property.CanWrite && IsBrowsable(property);
        }

        private static bool HasValue(object instance, PropertyInfo property)
        {
            return property.GetValue(instance, null) != null;
        }

        /// <summary>
        /// A property without BrowsableAttribute counts as browsable; only an explicit
        /// [Browsable(false)] excludes it.
        /// </summary>
        private static bool IsBrowsable(PropertyInfo property)
        {
            var attribute = GetCustomAttributes<BrowsableAttribute>(property, false).FirstOrDefault();
            return attribute == null || attribute.Browsable;
        }

        /// <summary>
        /// Trims all string properties of the given instance.
        /// </summary>
        /// <param name="instance">The object instance whose properties to process.</param>
        public static void TrimStringValues(object instance)
        {
            // A null instance is a no-op, not an error.
            if (instance == null)
            {
                return;
            }

            // Covers string properties at every level of the hierarchy, non-public ones included,
            // that have both a getter and a setter and are not marked [Browsable(false)].
            var properties = instance.GetType().GetPropertyInfos(typeof(string), recursive: true)
                .Where(IsRelevant);
            foreach (var property in properties)
            {
                // Null values are skipped, and every non-null string is written back, even when
                // Trim leaves it unchanged, which still runs the property's setter.
                if (property.GetValue(instance, null) is string str)
                {
                    property.SetValue(instance, str.Trim(), null);
                }
            }
        }

        internal static object CreateAccessor(this object instance)
        {
            return new Internal.ReflectionInstanceAccessor(instance);
        }
    }
}
