/*
 * Layout engine choice; Default maps to dot and Undirected to fdp.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Visualization
{
    public enum GraphLayoutType
    {
        [EnumMember(Value = "dot")]
        Default = 0,

        [EnumMember(Value = "fdp")]
        Undirected = 1,
    }
}
