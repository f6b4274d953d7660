/*
 * Parses an INI-style text file once, in the constructor, into a read-only map of sections, each a
 * read-only map of name/value pairs, with case-insensitive keys at both levels. Each line is
 * trimmed, and blank lines and lines starting with ';' or '#' are skipped. A name=value line is
 * stored only after a section header has been seen. When the file ends, ConvertToReadOnly wraps
 * every section's dictionary in an IniFileSection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jaltalia.Collections.Generic;

namespace Jaltalia.Configuration
{
    public sealed class IniFileReader
    {
        private const char EqualitySign = '=';
        private const char SectionOpenBracket = '[';
        private const char SectionCloseBracket = ']';
        private const char CommentStart1 = ';';
        private const char CommentStart2 = '#';

        public ReadOnlyDictionary<string, IniFileSection> Sections { get; }

        public IniFileReader(string path)
        {
            Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

            using (var sr = File.OpenText(path))
            {
                string section = null;

                // Peek returns -1 at end of stream, so the loop stops once every line has been
                // read.
                while (sr.Peek() != -1)
                {
                    string input = sr.ReadLine()?.Trim();
                    if (input == null || input.Length == 0 || input[0] == CommentStart2 || input[0] == CommentStart1) continue;

                    // Inside a section, a line is tried as a pair before it is tried as a header,
                    // so "[a=b]" there is stored as name "[a" with value "b]".
                    if (section != null)
                    {
                        int iEqual = input.IndexOf(EqualitySign);
                        // Needs a non-empty name and at least one character after '='. So "a=" and
                        // "=b" are not stored. Example: "port = 80" gives iEqual 5, name "port"
                        // and value "80".
                        if (iEqual > 0 && iEqual < input.Length - 1)
                        {
                            string name = input.Substring(0, iEqual).TrimEnd();
                            string value = input.Substring(iEqual + 1, input.Length - iEqual - 1).TrimStart();

                            // A repeated name in the same section overwrites the earlier value.
                            sections[section][name] = value;
                            continue;
                        }
                    }

                    // "[]" is rejected because a header must be longer than two characters. A
                    // repeated header reuses the existing dictionary, so entries under both copies
                    // merge.
                    if (input.Length > 2 && input[0] == SectionOpenBracket && input[input.Length - 1] == SectionCloseBracket)
                    {
                        section = input.Substring(1, input.Length - 2).Trim();
                        if (!sections.ContainsKey(section)) sections.Add(section, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));
                    }
                }
            }

            Sections = ConvertToReadOnly(sections);
        }

        private static ReadOnlyDictionary<string, IniFileSection> ConvertToReadOnly(Dictionary<string, Dictionary<string, string>> sections)
        {
            var result = new Dictionary<string, IniFileSection>(StringComparer.OrdinalIgnoreCase);

            foreach (KeyValuePair<string, Dictionary<string, string>> section in sections)
            {
                result.Add(section.Key, new IniFileSection(section.Value));
            }

            return new ReadOnlyDictionary<string, IniFileSection>(result);
        }
    }

    public sealed class IniFileSection : ReadOnlyDictionary<string, string>
    {
        internal IniFileSection(IDictionary<string, string> items) : base(items) { }
    }
}
