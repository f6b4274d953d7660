using System;
using System.Runtime.Serialization;

namespace Jaltalia.Workflow;

/// <summary>
/// Class for workflow specific exceptions
/// </summary>
[Serializable]
public sealed class WorkflowException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowException"/> class.
    /// </summary>
    public WorkflowException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    public WorkflowException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="inner">The inner.</param>
    public WorkflowException(string message, Exception inner)
        : base(message, inner)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowException"/> class.
    /// </summary>
    /// <param name="info">The info.</param>
    /// <param name="context">The context.</param>
    private WorkflowException(SerializationInfo? info, StreamingContext context)
        : base(info, context)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowException"/> class.
    /// </summary>
    /// <param name="stateMachine">The state machine.</param>
    /// <param name="message">The message.</param>
    internal WorkflowException(object stateMachine, string message)
        : this(string.Format("{0}: {1}", stateMachine, message))
    {
    }
}
