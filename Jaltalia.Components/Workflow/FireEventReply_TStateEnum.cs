using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Jaltalia.Workflow;

/// <summary>
/// Class containing the result of an event that changed the state machine
/// </summary>
[DataContract(Namespace = WorkflowConfiguration.Namespace)]
public sealed class FireEventReply<TStateEnum>
    where TStateEnum : struct, Enum
{
    /// <summary>
    /// Gets the singleton of <see cref="FireEventReply{TStateEnum}"/>
    /// </summary>
    [SuppressMessage("Design", "CA1000:Do not declare static members on generic types")]
    public static FireEventReply<TStateEnum> Default { get; } =
        new FireEventReply<TStateEnum>(
            FireEventReply.Create(default(TStateEnum),
                default(TStateEnum), properties: null));

    /// <summary>
    /// Gets the state before the event was fired
    /// </summary>
    [DataMember(IsRequired = true)]
    public TStateEnum StateBefore { get; private set; }

    /// <summary>
    /// Gets the state after the event was fired
    /// </summary>
    [DataMember(IsRequired = true)]
    public TStateEnum StateAfter { get; private set; }

    /// <summary>
    /// Gets the process properties after the event was fired
    /// </summary>
    [DataMember(IsRequired = true)]
    public ContextPropertyContainer? Properties { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="FireEventReply{TStateEnum}"/> class
    /// </summary>
    /// <param name="reply">The untyped reply.</param>
    internal FireEventReply(FireEventReply reply)
    {
        // The untyped reply carries the states as objects; unboxing throws InvalidCastException
        // unless they hold exactly TStateEnum.
        StateBefore = (TStateEnum)reply.StateBefore;
        StateAfter = (TStateEnum)reply.StateAfter;
        // The container is shared with the untyped reply, so changes through either are seen by
        // both.
        Properties = reply.Properties;
    }
}
