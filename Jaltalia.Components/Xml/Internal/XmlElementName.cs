using System.Runtime.Serialization;

namespace Jaltalia.Xml.Internal
{
    /// <summary>
    /// Names of the child elements of a member in an XML documentation file.
    /// </summary>
    internal enum XmlElementName
    {
        [EnumMember(Value = "summary")]
        Summary,

        [EnumMember(Value = "remarks")]
        Remarks,

        [EnumMember(Value = "returns")]
        Returns,

        [EnumMember(Value = "value")]
        Value,

        [EnumMember(Value = "example")]
        Example,
    }
}
