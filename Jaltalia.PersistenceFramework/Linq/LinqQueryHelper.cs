/*
 * Reflection and expression helpers shared by the LINQ provider, plus two public entry points that
 * parse a query and return its generated SQL text or its parameters. FindIEnumerable and
 * GetElementType work out the element type of a sequence, and TryConvertToArray uses that type to
 * turn an IEnumerable<T> into an array. The constant readers pull ints or typed values out of
 * constant nodes and fall back to null or default. The type predicates classify bool, enum and
 * numeric types, including their nullable forms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.QueryExecution;
using Jaltalia.Reflection;
using Remotion.Linq;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;
using Check = Jaltalia.PersistenceFramework.Internal.Check;

namespace Jaltalia.PersistenceFramework.Linq;

public static class LinqQueryHelper
{
    /// <summary>
    /// Combining CreateInstance with both visibilities lets non-public constructors be used.
    /// </summary>
    private const BindingFlags createInstanceBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance;
    /// <inheritdoc cref="Activator.CreateInstance(Type,BindingFlags,Binder,Object[],CultureInfo)"/>
    internal static object CreateInstance(Type instanceType, params object[] args)
    {
        // The constructor is chosen by the runtime types of args, and non-public constructors also
        // qualify.
        return Activator.CreateInstance(instanceType, bindingAttr: createInstanceBindingFlags, binder: null, args: args, culture: CultureInfo.InvariantCulture);
    }
    internal static Type? FindIEnumerable(Type? sequenceType)
    {
        // object and string stop the search, so string is treated as a scalar even though it
        // implements IEnumerable<char>. A null type also ends the BaseType recursion.
        if (sequenceType is null || sequenceType == typeof(object) || sequenceType == typeof(string))
        {
            return null;
        }

        if (sequenceType.IsArray)
        {
            // An array maps to IEnumerable of its element type, so int[] gives IEnumerable<int>.
            return GetSequenceType(sequenceType.GetElementType()!);
        }
        if (sequenceType.IsGenericType)
        {
            // Each generic argument T is tested for IEnumerable<T>. For example, List<int> returns
            // IEnumerable<int>. Dictionary<string,int> matches neither string nor int, so it is
            // found through its interfaces as IEnumerable<KeyValuePair<string,int>>.
            foreach (Type arg in sequenceType.GetGenericArguments())
            {
                Type enumerableType = typeof(IEnumerable<>).MakeGenericType(arg);
                if (enumerableType.IsAssignableFrom(sequenceType))
                {
                    return enumerableType;
                }
            }
        }
        foreach (Type interfaceType in sequenceType.GetInterfaces())
        {
            Type? type = FindIEnumerable(interfaceType);
            if (type is not null)
            {
                return type;
            }
        }
        // When no interface matches, the base class is tried next; the chain ends at object or
        // null and returns null.
        return FindIEnumerable(sequenceType.BaseType);
    }

    /// <summary>
    /// Find the sequence type. e.g. if type is IEnumerable<int>, return int. Otherwise just return type.
    /// </summary>
    public static Type GetElementType(Type sequenceType)
    {
        Type? ienum = FindIEnumerable(sequenceType);
        if (ienum is not null)
        {
            // The found type is always a closed IEnumerable<T>, so its single generic argument is
            // the element type.
            return ienum.GetGenericArguments()[0];
        }

        return sequenceType;
    }

    /// <summary>
    /// Converts enumerable to array if it is an IEnumerable<> other than a String or an Array. Arrays are always converted to arrays.
    /// </summary>
    public static bool TryConvertToArray(this IEnumerable? instance, [MaybeNullWhen(false)][NotNullWhen(true)] out ICollection? array)
    {
        array = null;
        if (instance is null)
        {
            return false;
        }

        if (instance is string)
        {
            return false;
        }

        var instanceType = instance.GetType();
        // Arrays are returned as they are, not copied.
        if (instanceType.IsArray)
        {
            array = (ICollection)instance;
            return true;
        }
        // For a type with no IEnumerable<T>, GetElementType returns the type itself, so the check
        // below fails; an ArrayList, for example, returns false.
        Type type = GetElementType(instanceType);
        if (!typeof(IEnumerable<>).MakeGenericType(type).IsAssignableFrom(instanceType))
        {
            return false;
        }

        // Calls Enumerable.ToArray<T> through reflection with the found element type, which
        // enumerates the sequence once into a new T[].
        array = (ICollection)typeof(Enumerable).InvokeGeneric<object>("ToArray", new[] { type }, instance)!;
        return true;
    }

    internal static int? GetIntConstant(Expression expression)
    {
        var exp = expression as ConstantExpression;
        // Only a ConstantExpression or a SqlLiteralExpression yields a value, and any other node
        // gives null. A null value converts to 0, and a value that cannot be converted makes
        // Convert.ToInt32 throw.
        if (exp == null)
        {
            SqlLiteralExpression sqlExp = expression as SqlLiteralExpression;
            if (sqlExp == null)
            {
                return null;
            }

            return Convert.ToInt32(sqlExp.Value, CultureInfo.InvariantCulture);
        }

        return Convert.ToInt32(exp.Value, CultureInfo.InvariantCulture);
    }

    internal static T GetConstantValue<T>(this Expression expression)
    {
        var exp = expression as ConstantExpression;
        if (exp != null)
        {
            var value = exp.Value;
            // A null value, or a value of another type, falls through to default(T). A zero or
            // null result therefore doesn't distinguish a missing constant from a real one.
            if (value is T tValue)
            {
                return tValue;
            }
        }

        return default(T);
    }

    internal static T GetParameterValue<T>(this MethodCallExpression methodCallExpression, int parameterPosition)
    {
        // A position past the last argument gives default(T) instead of an exception.
        if (methodCallExpression.Arguments.Count <= parameterPosition)
        {
            return default;
        }

        return GetConstantValue<T>(methodCallExpression.Arguments[parameterPosition]);
    }

    /// <summary>
    /// A DateTime (also boxed or nullable) gets the Unspecified kind, so it is not shifted between time
    /// zones on its way to and from the server; other values are returned unchanged.
    /// </summary>
    internal static T AdjustDateTime<T>(T value)
        => value is DateTime dateTime ? (T)(object)DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified) : value;

    internal static Type GetNonNullableValueType(this Type type)
    {
        // For example, int? gives int, and a non-nullable type is returned unchanged.
        return Nullable.GetUnderlyingType(type) ?? type;
    }

    public static IDictionary<string, object?> GetParameters(IQueryable queryable)
    {
        Check.Argument(queryable, nameof(queryable));
        // The queryable must come from this provider, because any other IQueryable fails this
        // cast.
        var queryParser = ((ILinqQueryContextProvider)queryable).QueryContext;
        QueryExecutor ex = new QueryExecutor(queryParser);
        var model = ex.Parse(queryable.Expression);
        // Parameter names must be unique, or ToDictionary throws.
        return ex.GenerateSqlCommand(model).Parameters.ToDictionary(p => p.Name, p => p.Value);
    }
    internal static Type GetSequenceType(Type elementType)
    {
        return typeof(IEnumerable<>).MakeGenericType(Check.Argument(elementType, nameof(elementType)));
    }
    public static string GetSqlCommand(IQueryable queryable)
    {
        Check.Argument(queryable, nameof(queryable));
        var queryParser = ((ILinqQueryContextProvider)queryable).QueryContext;
        QueryExecutor ex = new QueryExecutor(queryParser);
        var model = ex.Parse(queryable.Expression);
        return ex.GenerateSqlCommand(model).CommandText;
    }

    internal static MethodInfo GetStaticMethod(this Type declaringType, string methodName, params Type[] argumentTypes)
    {
        // Only public static methods whose argument types match exactly are found. The
        // null-forgiving operator only silences the warning, so when nothing matches the result is
        // still null.
        return declaringType.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static, null, argumentTypes, null)!;
    }

    internal static bool IsBoolType(this Type type)
    {
        return type == typeof(bool) || type == typeof(bool?);
    }

    internal static bool IsEnumType(this Type type)
    {
        if (type.IsEnum)
        {
            return true;
        }

        var underlyingType = Nullable.GetUnderlyingType(type);
        // This branch also returns true for nullable enums such as DayOfWeek?.
        return underlyingType != null && underlyingType.IsEnum;
    }

    internal static bool IsNumericType(this Type type)
    {
        // bool and the native-sized integers are primitive types, so they are excluded here before
        // the primitive test; enums are excluded as well.
        if (type == typeof(bool) || type == typeof(nint) || type == typeof(nuint) || type.IsEnum)
        {
            return false;
        }

        if (type.IsPrimitive || type == typeof(decimal))
        {
            return true;
        }
        Type? underlyingType = Nullable.GetUnderlyingType(type);
        // Nullable forms follow their underlying type, so double? is numeric while bool? and a
        // nullable enum are not.
        return underlyingType is not null && IsNumericType(underlyingType);
    }
}
