using System.ComponentModel;
using System.Runtime.Serialization;
using Jaltalia.ComponentModel;

namespace Jaltalia.Workflow.Tracking;

/// <summary>
/// Specify the kind of tracking provider.
/// </summary>
[TypeConverter(typeof(LocalizedEnumConverter))]
// ReSharper disable once EnumUnderlyingTypeIsInt
public enum KindOfTracking
{
    /// <summary>
    /// Intern tracking, will be done automatically by the state machine management.
    /// </summary>
    [EnumMember] Automatic,
    /// <summary>
    /// Another tracking kind, which could be user defined.
    /// </summary>
    [EnumMember] UserDefined
}
