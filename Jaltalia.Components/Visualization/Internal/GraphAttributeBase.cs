using System;
using System.Linq;
using Jaltalia.Mapping;

namespace Jaltalia.Visualization.Internal
{
    /// <summary>
    /// One Graphviz attribute (name and value) of a graph, node or edge; written in DOT as name="value".
    /// </summary>
    public abstract class GraphAttributeBase
    {
        protected GraphAttributeBase(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }

        /// <summary>
        /// The value as written in DOT: a quoted string.
        /// </summary>
        protected virtual string DotValue => Quote(Value);

        public override string ToString() => Name + "=" + DotValue;

        /// <summary>
        /// Joins the mapped values of the members with ",", as Graphviz expects for lists such as styles.
        /// </summary>
        protected static string ToString<TEnum>(TEnum[] values)
            where TEnum : struct, Enum
            => string.Join(",", values.Select(value => value.GetEnumMemberValue()));

        internal static string Quote(string text) => "\"" + (text ?? string.Empty).Replace("\"", "\\\"") + "\"";
    }
}
