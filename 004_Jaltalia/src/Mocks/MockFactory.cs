using System;

namespace Jaltalia.Mocks
{
    /// <summary>
    /// Creates instances of mock types, whose constructors are usually not public.
    /// </summary>
    public static class MockFactory
    {
        public static T CreateInstance<T>() => (T)CreateInstance(typeof(T));

        public static object CreateInstance(Type type)
            => Activator.CreateInstance(type ?? throw new ArgumentNullException(nameof(type)), nonPublic: true);
    }
}
