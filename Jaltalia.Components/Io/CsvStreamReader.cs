/*
 * Reads delimited text one line per record and returns each record as a dictionary from field name
 * to value. On the first ReadFields call with HasHeaderLine set, the header line is consumed and
 * its trimmed names are kept; record values are keyed by those names, or by "Field1", "Field2" and
 * so on past the header or without one. When BoundaryChar is set, SplitIntoFields drops the
 * boundary characters and protects delimiters inside them with a placeholder before splitting,
 * then restores them. DelimiterChar, BoundaryChar and HasHeaderLine should be set before the first
 * ReadFields call, because the header is read only then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Jaltalia.Io
{
    public sealed class CsvStreamReader : StreamReader
    {
        //THIS FILE CAN NOT BE BOTH E.G. SEMICOLON AND COMMA !!!
        private string[] fieldNames;
        /// <summary>
        /// Marks a delimiter inside boundaries so Split leaves it alone; after the split every
        /// occurrence of this character becomes DelimiterChar, including one that was already in
        /// the data.
        /// </summary>
        private const char placeholderChar = '⌀';
        /// <summary>
        /// Stays true until a first record has been returned, so the header line is read exactly
        /// once.
        /// </summary>
        private bool isFirst;

        public char DelimiterChar { get; set; }

        public char? BoundaryChar { get; set; }

        public bool HasHeaderLine { get; set; }

        public CsvStreamReader(string filename, Encoding encoding = null) : base(filename, encoding ?? Encoding.UTF8)
        {
            Initialize();
        }

        public CsvStreamReader(Stream stream, Encoding encoding = null) : base(stream, encoding ?? Encoding.UTF8)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Defaults: semicolon delimiter, no boundary character and no header line.
            DelimiterChar = ';';
            isFirst = true;
        }

        public IDictionary<string, string> ReadFields()
        {
            string line;
            var ret = new Dictionary<string, string>();
            // If the stream ends at the header, null is returned and isFirst stays true.
            if (isFirst && HasHeaderLine)
            {
                if ((line = base.ReadLine()) == null) return null;
                fieldNames = SplitIntoFields(line, true);
            }
            if ((line = base.ReadLine()) == null) return null;
            var fields = SplitIntoFields(line, false);
            for (int i = 0; i < fields.Length; i++)
            {
                // Example: header "a;b" and line "1;2;3" give keys a, b and Field3; duplicate
                // header names make Add throw ArgumentException.
                var fieldName = (HasHeaderLine && i < fieldNames.Length) ? fieldNames[i] : "Field" + (i + 1);
                ret.Add(fieldName, fields[i]);
            }
            isFirst = false;
            return ret;
        }

        public string GetHeaderName(int index)
        {
            // Null until a header has been read; an index past the header throws.
            return fieldNames?[index];
        }

        private string[] SplitIntoFields(string line, bool trim)
        {
            if (this.BoundaryChar != null)
            {
                // isBegin is true inside a boundary; skipped is true right after a closing
                // boundary, so a doubled boundary is kept as one literal and reopens it: "a""b"
                // gives a"b.
                bool isBegin = false, skipped = false;
                var chars = line.ToCharArray();
                var sb = new StringBuilder();
                foreach (var c in chars)
                {
                    if (c == BoundaryChar)
                    {
                        if (isBegin)
                        {
                            isBegin = false;
                            skipped = true;
                            continue;
                        }
                        else
                        {
                            isBegin = true;
                            if(!skipped)
                            {
                                continue;
                            }
                        }
                    }
                    if (isBegin && c == DelimiterChar)
                    {
                        sb.Append(placeholderChar);
                        skipped = false;
                        continue;
                    }
                    sb.Append(c);
                    skipped = false;
                }
                line = sb.ToString();
            }
            // Example with boundary '"': "x;y";z becomes x⌀y;z, splits into x⌀y and z, and then
            // into x;y and z.
            var ret = line.Split(new[] { DelimiterChar });
            if (this.BoundaryChar != null)
            {
                for (int i = 0; i < ret.Length; i++)
                {
                    ret[i] = ret[i].Replace(placeholderChar, DelimiterChar);
                }
            }
            // Only header names are trimmed; record values keep their spaces.
            if (trim)
            {
                for (int i = 0; i < ret.Length; i++)
                {
                    ret[i] = ret[i].Trim();
                }
            }
            return ret;
        }
    }
}
