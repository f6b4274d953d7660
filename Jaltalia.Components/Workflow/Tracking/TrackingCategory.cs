using System.Runtime.Serialization;

namespace Jaltalia.Workflow.Tracking;

/// <summary>
/// Type of a <see cref="TrackingRecord"/>
/// </summary>
public enum TrackingCategory
{
    /// <summary>
    /// A variable has changed.
    /// </summary>
    [EnumMember] VariableChanged,

    /// <summary>
    /// An execution state changed.
    /// </summary>
    [EnumMember] ExecutionStateChanged,

    /// <summary>
    /// A version changed.
    /// </summary>
    [EnumMember] VersionChanged,

    /// <summary>
    /// A state changed.
    /// </summary>
    [EnumMember] StateChanged,

    /// <summary>
    /// An event was fired.
    /// </summary>
    [EnumMember] EventFired,

    /// <summary>
    /// Any error was logged.
    /// </summary>
    [EnumMember] ErrorOccurred,

    /// <summary>
    /// User Defined Tracking Record
    /// </summary>
    [EnumMember] UserDefined
}
