using Jaltalia.ComponentModel;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Jaltalia.Security
{
    /// <summary>
    /// enum is reused in KLogon and KLogon.WcfClient - changes must be reflected there
    /// </summary>
    [DataContract(Namespace = "http://jaltalia.com/security")]
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum EntityPermission
    {
        /// <summary>
        /// Numeric values travel in data contracts, so reordering or renumbering breaks
        /// compatibility.
        /// </summary>
        [EnumMember]
        Create = 0,

        [EnumMember]
        Delete = 1,

        [EnumMember]
        Edit = 2,

        [EnumMember]
        View = 3,

        [EnumMember]
        Minimum = 4,

        [EnumMember]
        Copy = 5,
    }
}
