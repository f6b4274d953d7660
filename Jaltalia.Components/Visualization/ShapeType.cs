/*
 * Node shapes as Graphviz shape names. The zero default, RoundedRecord, maps to Mrecord, Record
 * maps to record, and None maps to the keyword none.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Visualization
{
    public enum ShapeType
    {
        [EnumMember(Value = "Mrecord")]
        RoundedRecord = 0,

        [EnumMember(Value = "record")]
        Record = 1,

        [EnumMember(Value = "diamond")]
        Diamond = 2,

        [EnumMember(Value = "plaintext")]
        PlainText = 3,

        [EnumMember(Value = "none")]
        None = 4,

        [EnumMember(Value = "ellipse")]
        Ellipse = 5,

        [EnumMember(Value = "rectangle")]
        Rectangle = 6,
    }
}
