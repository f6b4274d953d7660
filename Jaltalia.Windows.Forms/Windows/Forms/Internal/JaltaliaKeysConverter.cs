/*
 * Converts Keys shortcuts to and from text with a KeysConverter cached per UI culture, swapping
 * the Oem key names in replacings for the characters paired with them. ToString converts first,
 * then replaces names with characters; FromString replaces characters with names first, then
 * parses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Internal
{
    public static class JaltaliaKeysConverter
    {
        /// <summary>
        /// Pairs are applied in list order; keys with two enum names, such as OemSemicolon and
        /// Oem1, appear under both so either spelling gets replaced.
        /// </summary>
        private static readonly IList<(string German, string English)> replacings =
            new[]
                {
                    ("OemMinus", "-"),
                    ("OemPeriod", "."),
                    ("OemSemicolon", "Ü"),
                    ("Oem1", "Ü"),
                    ("Oemtilde", "Ö"),
                    ("Oem3", "Ö"),
                    ("OemOpenBrackets", "ß"),
                    ("Oem4", "ß"),
                    ("OemQuotes", "Ä"),
                    ("Oem7", "Ä")
                };

        /// <summary>
        /// One converter per CurrentUICulture LCID; GetOrAdd may run the factory twice under
        /// contention but keeps one.
        /// </summary>
        private static readonly ConcurrentDictionary<int, KeysConverter>
        converters = new ConcurrentDictionary<int, KeysConverter>();

        private static string ReviseKeyString(
            this string value,
            Func<(string German, string English), string> getFrom,
            Func<(string German, string English), string> getTo)
        {
            if (value.IsNullOrWhiteSpace())
            {
                return value;
            }

            foreach ((string German, string English) in JaltaliaKeysConverter.replacings)
            {
                // Ordinal and in list order: FromString("Ctrl+Ü") matches the OemSemicolon pair
                // first, giving Ctrl+OemSemicolon, so the later Oem1 pair finds nothing.
                value = value.Replace(getFrom(arg: (German, English)), getTo(arg: (German, English)), StringComparison.Ordinal);
            }

            return value;
        }

        /// <summary>
        /// A null converter result yields an empty string.
        /// </summary>
        public static string ToString(Keys shortcut) => JaltaliaKeysConverter.Converter.ConvertToString(shortcut)?.ReviseKeyString(
                replacing => replacing.German,
                replacing => replacing.English) ?? string.Empty;

        internal static Keys FromString(string shortcut)
            => (Keys)JaltaliaKeysConverter.Converter.ConvertFromString(
                shortcut.ReviseKeyString(replacing => replacing.English, replacing => replacing.German));

        private static KeysConverter Converter => JaltaliaKeysConverter.converters.GetOrAdd(
                    CultureInfo.CurrentUICulture.LCID,
                    JaltaliaKeysConverter.CreateKeysConverter);

        private static KeysConverter CreateKeysConverter(int dummy)
        {
            var result = new KeysConverter();
            // The returned collection is discarded; the call only acts on this converter.
            result.GetStandardValues();

            return result;
        }
    }
}
