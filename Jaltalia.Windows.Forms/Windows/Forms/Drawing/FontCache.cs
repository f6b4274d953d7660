/*
 * Supplies Font objects that differ from a base font only in size or style, reusing one instance
 * per combination of font name, size and style. Each request first stores the base font under its
 * own key, so asking for its own size and style returns that same instance. Any other combination
 * is created once from the base font's family and then served from the cache.
 */
using Jaltalia.Collections.Concurrent;
using Jaltalia.PersistenceFramework;
using System;
using System.Drawing;

namespace Jaltalia.Windows.Forms.Drawing
{
    public sealed class FontCache
    {
        /// <summary>
        /// Keyed by font name, the exact bit pattern of the size and the numeric style, built by
        /// GetKey.
        /// </summary>
        private readonly WeakReferenceCache<EntityKey, Font> cache = new WeakReferenceCache<EntityKey, Font>();

        public Font GetFont(Font baseFont, float? newSize = null, FontStyle? newStyle = null)
        {
            if (baseFont == null) throw new ArgumentNullException(nameof(baseFont));

            newSize = newSize ?? baseFont.Size;
            newStyle = newStyle ?? baseFont.Style;

            cache.TryAdd(GetKey(baseFont), baseFont);
            // The name is part of the key, but a new font is built from the base font's
            // FontFamily.
            return cache.GetValue(GetKey(baseFont.Name, newSize.Value, newStyle.Value), (key) => new Font(baseFont.FontFamily, newSize.Value, newStyle.Value));
        }

        private static EntityKey GetKey(string name, float size, FontStyle style)
        {
            // The float size is widened to double and its exact bits are used, so 9.0 and 9.5 give
            // different keys without any rounding.
            return EntityKey.Create(name).Add(BitConverter.DoubleToInt64Bits(size)).Add((int)style);
        }

        private static EntityKey GetKey(Font font)
        {
            return GetKey(font.Name, font.Size, font.Style);
        }
    }
}
