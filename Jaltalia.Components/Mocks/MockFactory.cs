using System.Reflection;
using System.Runtime.Serialization;

namespace Jaltalia.Mocks;

/// <summary>
/// Creates objects for tests and analysis: through the parameterless constructor, public or not, and
/// without running any constructor where the type has none.
/// </summary>
public static class MockFactory
{
    public static T CreateInstance<T>() => (T)CreateInstance(typeof(T));

    public static object CreateInstance(Type type)
    {
        if (type == null)
            throw new ArgumentNullException(nameof(type));

        return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(type, true)
            : FormatterServices.GetUninitializedObject(type);
    }
}
