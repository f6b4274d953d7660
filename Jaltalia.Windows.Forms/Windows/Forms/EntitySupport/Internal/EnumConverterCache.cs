/*
 * Keeps one LocalizedBindingEnumConverter per enum type, created on first request and keyed by the
 * type's runtime handle.
 */
using Jaltalia.Collections.Concurrent;
using Jaltalia.ComponentModel;
using System;

namespace Jaltalia.Windows.Forms.EntitySupport.Internal
{
    internal static class EnumConverterCache
    {
        private static readonly ICacheDictionary<RuntimeTypeHandle, LocalizedBindingEnumConverter> cache = new CacheDictionary<RuntimeTypeHandle, LocalizedBindingEnumConverter>();

        internal static LocalizedBindingEnumConverter Get(Type enumType)
        {
            // The handle is turned back into a Type only when a converter has to be built.
            return cache.GetValue(enumType.TypeHandle, handle => new LocalizedBindingEnumConverter(Type.GetTypeFromHandle(handle)));
        }
    }
}
