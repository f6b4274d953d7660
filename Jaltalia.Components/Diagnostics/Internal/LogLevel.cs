/*
 * Log severity levels ordered from Error to Debug. Each EnumMember has no Value, so each level is
 * serialized by its name.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Diagnostics.Internal
{
    [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
    public enum LogLevel
    {
        [EnumMember]
        Error,
        [EnumMember]
        Warn,
        [EnumMember]
        Info,
        [EnumMember]
        Debug
    }
}
