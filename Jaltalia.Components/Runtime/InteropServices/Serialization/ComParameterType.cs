/*
 * Type tags for parameters passed over COM, serialized with no contract namespace. Null is zero
 * and so the default tag. Int64 and Boolean come after String, so the numbers do not follow type
 * width.
 */
namespace Jaltalia.Runtime.InteropServices.Serialization
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "")]
    [SuppressMessage(
        "Jaltalia",
        "KR1023:DataContractsMustHaveANamespace",
        Justification = "JDoe: Für Delphi sind keine Namespaces möglich")]
    internal enum ComParameterType
    {
        [EnumMember]
        Null = 0,

        [EnumMember]
        Int32 = 1,

        [EnumMember]
        Double = 2,

        [EnumMember]
        DateTime = 3,

        [EnumMember]
        String = 4,

        [EnumMember]
        Int64 = 5,

        [EnumMember]
        Boolean = 6
    }
}
