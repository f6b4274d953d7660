using Jaltalia.Reflection;
using Jaltalia.Serialization;
using Jaltalia.Workflow.Internal;
using Jaltalia.Workflow.Persistence;
using Jaltalia.Workflow.StateMachines;
using Jaltalia.Workflow.Tracking;
using System.Collections;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Jaltalia.Workflow;

/// <summary>
/// Handy extension methods for <see cref="IStateMachineInstance"/> class
/// </summary>
[SuppressMessage("Design", "CA1030:Use events where appropriate")]
public static partial class StateMachineInstanceExtensions
{
    /// <summary>
    /// Fires an event to the state machine
    /// </summary>
    /// <typeparam name="TEventEnum">The type of the event enum.</typeparam>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <param name="eventId">The event id.</param>
    /// <returns>A <see cref="FireEventReply"/> instance.</returns>
    public static FireEventReply FireEvent<TEventEnum>(this IStateMachineInstance stateMachineInstance, TEventEnum eventId) where TEventEnum : struct, Enum
    {
        return stateMachineInstance.FireEvent(FireEventMessage.Create(eventId));
    }

    /// <summary>
    /// Fires an event to the state machine.
    /// </summary>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <param name="eventMessage">The event.</param>
    public static FireEventReply FireEvent(this IStateMachineInstance stateMachineInstance, FireEventMessage eventMessage)
    {
        if (stateMachineInstance == null)
            throw new ArgumentNullException(nameof(stateMachineInstance));

        // The state machine object is resolved from the persisted instance on every call.
        return StateMachineFactory.Get(stateMachineInstance).FireEvent(eventMessage);
    }

    /// <summary>
    /// Fires an event to the state machine
    /// </summary>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <param name="eventTypeName">Name of the event type.</param>
    /// <param name="eventName">The event identifier.</param>
    /// <returns>The result of the <see cref="FireEventReply"/>.</returns>
    public static FireEventReply FireEvent(this IStateMachineInstance stateMachineInstance, string eventTypeName, string eventName)
    {
        return stateMachineInstance.FireEvent(FireEventMessage.Create(eventTypeName, eventName));
    }

    /// <summary>
    /// Tries the fire event to the state machine
    /// </summary>
    /// <typeparam name="TEventEnum">The type of the event enum.</typeparam>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <param name="eventId">The event id.</param>
    /// <returns><c>true</c> if event was run inside the state machine, <c>false</c> otherwise.</returns>
    public static bool TryFireEvent<TEventEnum>(this IStateMachineInstance stateMachineInstance, TEventEnum eventId) where TEventEnum : struct, Enum
    {
        FireEventReply? nullReply;
        return stateMachineInstance.TryFireEvent(FireEventMessage.Create(eventId), out nullReply);
    }

    /// <summary>
    /// Tries to fire the event to the state machine.
    /// </summary>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <param name="eventMessage">The event id.</param>
    /// <param name="reply">The reply.</param>
    /// <returns><c>true</c> if <paramref name="reply"/> can be use, <c>false</c> otherwise.</returns>
    public static bool TryFireEvent(this IStateMachineInstance stateMachineInstance, FireEventMessage eventMessage, [NotNullWhen(true)] out FireEventReply? reply)
    {
        if (stateMachineInstance == null)
            throw new ArgumentNullException(nameof(stateMachineInstance));

        IStateMachine stateMachine = StateMachineFactory.Get(stateMachineInstance);

        // Only fires after IsEventAllowed passes, so a disallowed event yields false and a null
        // reply instead of whatever FireEvent does with it.
        var result = stateMachine.IsEventAllowed(eventMessage);
        if (result)
        {
            reply = stateMachine.FireEvent(eventMessage);
        }
        else
        {
            reply = null;
        }

        return result;
    }

    /// <summary>
    /// Tries the fire event to the state machine
    /// </summary>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <param name="eventTypeName">Name of the event type.</param>
    /// <param name="eventName">The event id.</param>
    /// <returns><c>true</c> if event was run inside the state machine, <c>false</c> otherwise.</returns>
    public static bool TryFireEvent(this IStateMachineInstance stateMachineInstance, string eventTypeName, string eventName)
    {
        FireEventReply? reply;
        return stateMachineInstance.TryFireEvent(FireEventMessage.Create(eventTypeName, eventName), out reply);
    }

    /// <summary>
    /// Goes back to a specified state and executes the transition process steps related to the transition that goes from current state to the target state.
    /// </summary>
    /// <typeparam name="TStateEnum">The type of the state.</typeparam>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <param name="targetState">State of the target.</param>
    /// <param name="properties">The properties.</param>
    /// <returns>The properties passed by the caller.</returns>
    /// <seealso cref="ContextPropertyContainer"/>
    public static ContextPropertyContainer BackToState<TStateEnum>(
        this IStateMachineInstance stateMachineInstance,
        TStateEnum targetState,
        ContextPropertyContainer properties)
        where TStateEnum : struct, Enum
    {
        return stateMachineInstance.BackToState(targetState.ToString(), properties);
    }

    /// <summary>
    /// Goes back to a specified state and executes the transition process steps related to the transition that goes from current state to the target state.
    /// </summary>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <param name="targetStateName">State of the target.</param>
    /// <param name="properties">The properties.</param>
    /// <returns>The properties passed by the caller.</returns>
    /// <seealso cref="ContextPropertyContainer"/>
    public static ContextPropertyContainer BackToState(
        this IStateMachineInstance stateMachineInstance,
        string targetStateName,
        ContextPropertyContainer properties)
    {
        IStateMachine stateMachine = StateMachineFactory.Get(stateMachineInstance);
        // The name must match a member of the machine's state enum; Enum.Parse throws
        // ArgumentException otherwise.
        object targetState = Enum.Parse(stateMachine.StateType, targetStateName);
        var parameters = new object[] { targetState, properties };
        // BackToState is called by name through reflection, so renaming that member on the state
        // machine breaks this call at run time.
        return stateMachine.Invoke<ContextPropertyContainer>("BackToState", parameters);
    }

    /// <summary>
    /// Sets the state of the state machine to <see cref="FinalState.Finished"/> without executing any
    /// transitions. This call should not be used in the normal state machine
    /// execution flow. Please take care about potential side effects.
    /// </summary>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    public static void ForceFinish(this IStateMachineInstance stateMachineInstance)
    {
        StateMachineFactory.Get(stateMachineInstance).ForceFinish();
    }

    /// <summary>
    /// Initializes a state machine instance.
    /// </summary>
    /// <typeparam name="TStateMachineType">The type of the state machine.</typeparam>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <returns>The state machine instance.</returns>
    public static IStateMachine Initialize<TStateMachineType>(this IStateMachineInstance stateMachineInstance)
        where TStateMachineType : IStateMachine, new()
    {
        // A new machine object is created per call and bound to the given instance.
        var stateMachine = new TStateMachineType();
        stateMachine.Initialize(stateMachineInstance);

        return stateMachine;
    }

    /// <summary>
    /// Initializes the specified state machine type.
    /// </summary>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <param name="stateMachineType">Type of the state machine.</param>
    /// <returns>The state machine instance.</returns>
    public static IStateMachine Initialize(this IStateMachineInstance stateMachineInstance, Type stateMachineType)
    {
        // stateMachineType must have a public parameterless constructor and implement
        // IStateMachine, or this throws.
        var stateMachine = (IStateMachine)Activator.CreateInstance(stateMachineType);
        stateMachine.Initialize(stateMachineInstance);

        return stateMachine;
    }

    /// <summary>
    /// Adds a tracking record to the sate machine.
    /// </summary>
    /// <param name="stateMachineInstance">The instance.</param>
    /// <param name="message">The message.</param>
    public static void Track(this IStateMachineInstance stateMachineInstance, string message)
    {
        // User tracking entries always carry the UserDefined kind and category and an empty extra
        // text.
        TrackingManager.Track(stateMachineInstance, message, KindOfTracking.UserDefined, TrackingCategory.UserDefined, string.Empty);
    }

    /// <summary>
    /// Gets the mandatory future state on a non-deterministic state.
    /// </summary>
    /// <typeparam name="TStateEnum">The type of the state enum.</typeparam>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <returns>The possible future states as mandatory.</returns>
    public static IEnumerable<TStateEnum> GetMandatoryFutureStates<TStateEnum>(this IStateMachineInstance stateMachineInstance)
        where TStateEnum : struct, Enum
    {
        // Cast throws InvalidCastException when TStateEnum is not the machine's state enum.
        return stateMachineInstance.GetMandatoryFutureStates().Cast<TStateEnum>();
    }

    /// <summary>
    /// Gets the mandatory future state on a non-deterministic state.
    /// </summary>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <returns>The possible future states as mandatory.</returns>
    public static IEnumerable<Enum> GetMandatoryFutureStates(this IStateMachineInstance stateMachineInstance)
    {
        if (stateMachineInstance == null)
            throw new ArgumentNullException(nameof(stateMachineInstance));

        // Type.GetType returns null when the stored type name cannot be resolved, and the next
        // call then throws NullReferenceException.
        Type stateMachineType = Type.GetType(stateMachineInstance.StateMachineTypeName)!;
        return stateMachineType.CreateFlowAnalyzer().GetMandatoryFutureStates(stateMachineInstance);
    }

    /// <summary>
    /// Gets the all future states on a non-deterministic state.
    /// </summary>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <returns>The possible future states.</returns>
    /// <remarks>
    /// This is a totally different algorithm than the one used on <see cref="StateMachineDescriptionExtensions.GetAllFutureStates(Workflow.StateMachines.IStateMachine)"/>
    /// while this is taken the state machine topology into consideration..
    /// </remarks>
    public static IEnumerable<Enum> GetAllFutureStates(this IStateMachineInstance stateMachineInstance)
    {
        if (stateMachineInstance == null)
            throw new ArgumentNullException(nameof(stateMachineInstance));

        Type stateMachineType = Type.GetType(stateMachineInstance.StateMachineTypeName)!;
        return stateMachineType.CreateFlowAnalyzer().GetAllFutureStates(stateMachineInstance);
    }

    /// <summary>
    /// Gets the possible future states on a non-deterministic state.
    /// </summary>
    /// <typeparam name="TStateEnum">The type of the state enum.</typeparam>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <returns>The possible future states.</returns>
    /// <remarks>
    /// This is a totally different algorithm than the one used on <see cref="StateMachineDescriptionExtensions.GetAllFutureStates{TStateEnum}(Workflow.StateMachines.IStateMachine)"/>
    /// while this is taken the state machine topology into consideration..
    /// </remarks>
    public static IEnumerable<TStateEnum> GetAllFutureStates<TStateEnum>(this IStateMachineInstance stateMachineInstance)
        where TStateEnum : struct, Enum
    {
        return stateMachineInstance.GetAllFutureStates().Cast<TStateEnum>();
    }

    /// <summary>
    /// Gets all states on a non-deterministic state.
    /// </summary>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <returns>The flow of states ordered how they will be performed (not including revisited states).</returns>
    /// <remarks>
    /// This is a totally different algorithm than the one used on <see cref="StateMachineDescriptionExtensions.GetAllMainFutureStatesOrdered(Workflow.StateMachines.IStateMachine)"/>
    /// while this is taken the state machine topology into consideration.
    /// </remarks>
    public static IEnumerable<Enum> GetAllMainFutureStatesOrdered(this IStateMachineInstance stateMachineInstance)
    {
        if (stateMachineInstance == null)
            throw new ArgumentNullException(nameof(stateMachineInstance));

        Type stateMachineType = Type.GetType(stateMachineInstance.StateMachineTypeName)!;
        return stateMachineType.CreateFlowAnalyzer().GetAllMainFutureStatesOrdered(stateMachineInstance);
    }

    /// <summary>
    /// Gets all states on a non-deterministic state.
    /// </summary>
    /// <typeparam name="TStateEnum">The type of the state enum.</typeparam>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <returns>The flow of states ordered how they will be performed (not including revisited states).</returns>
    /// <remarks>
    /// This is a totally different algorithm than the one used on <see cref="StateMachineDescriptionExtensions.GetAllMainFutureStatesOrdered{TStateEnum}(Workflow.StateMachines.IStateMachine)"/>
    /// while this is taken the state machine topology into consideration.
    /// </remarks>
    public static IEnumerable<TStateEnum> GetAllMainFutureStatesOrdered<TStateEnum>(this IStateMachineInstance stateMachineInstance)
        where TStateEnum : struct, Enum
    {
        return stateMachineInstance.GetAllMainFutureStatesOrdered().Cast<TStateEnum>();
    }

    /// <summary>
    /// Gets the variable as value.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <param name="variableName">The name of the variable.</param>
    /// <returns>The value of the variable.</returns>
    public static TValue? GetVariable<TValue>(this IStateMachineInstance stateMachineInstance, Enum variableName)
    {
        if (stateMachineInstance == null)
            throw new ArgumentNullException(nameof(stateMachineInstance));

        if (variableName == null)
            throw new ArgumentNullException(nameof(variableName));

        // The Enum member's name is used as the variable key, so renaming the member loses access
        // to stored values.
        string? variable = stateMachineInstance.GetVariable(variableName.ToString());
        // A missing variable yields default(TValue), e.g. 0 for int, not an exception.
        if (variable == null)
            return default;

        return StringConvert.ToValue<TValue>(variable!);
    }

    /// <summary>
    /// Gets the state machine variable defined in a process step.
    /// </summary>
    /// <param name="stateMachineInstance">The instance.</param>
    /// <param name="variableName">Name of the variable.</param>
    /// <returns>The variable value.</returns>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static string? GetVariable(this IStateMachineInstance stateMachineInstance, string variableName)
    {
        if (stateMachineInstance == null)
            throw new ArgumentNullException(nameof(stateMachineInstance));

        // Lookup is by exact, case-sensitive name; the first match wins if names repeat.
        IStateMachineVariable? variable = stateMachineInstance.Variables.FirstOrDefault(item => item.Name == variableName);

        if (variable == null)
            return null;

        return variable.Value;
    }

    /// <summary>
    /// Sets the value of a variable.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="stateMachineInstance">The state machine instance.</param>
    /// <param name="variableName">The name of the variable.</param>
    /// <param name="value">The value of the variable.</param>
    public static void SetVariable<TValue>(this IStateMachineInstance stateMachineInstance, Enum variableName, TValue? value)
    {
        if (stateMachineInstance == null)
            throw new ArgumentNullException(nameof(stateMachineInstance));

        if (variableName == null)
            throw new ArgumentNullException(nameof(variableName));

        // The value is stored as a string together with its type name so it can be converted back
        // on read.
        SetVariable(stateMachineInstance, variableName.ToString(), StringConvert.ToString(value), typeof(TValue).GetAssemblyQualifiedNameLight());
    }

    private static IFlowAnalyzer CreateFlowAnalyzer(this Type stateMachineType)
    {
        // The flow analyzer is closed over the same generic arguments as the state machine's base
        // class.
        Type flowAnalyzerType = stateMachineType.CreateClosedGenericType(typeof(FlowAnalyzer<,>));
        return (IFlowAnalyzer)Activator.CreateInstance(flowAnalyzerType);
    }
}
