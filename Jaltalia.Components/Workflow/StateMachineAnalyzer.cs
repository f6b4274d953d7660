/*
 * Collects the process parameters a state machine declares and finds the closed generic helper
 * types that belong to a state machine type. The public GetProcessParameters walks the machine's
 * process steps and transitions, reads their ProcessParameterAttribute annotations, and then
 * repeats the walk on every sub state machine found among the steps. CreateClosedGenericType is
 * used elsewhere to build types such as the flow analyzer from the state machine's own generic
 * arguments.
 */
using Jaltalia.Reflection;
using Jaltalia.Workflow.ProcessSteps;
using Jaltalia.Workflow.ProcessSteps.Internal;
using Jaltalia.Workflow.StateMachines;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaltalia.Workflow;

/// <summary>
/// The <see cref="StateMachineAnalyzer"/> class.
/// </summary>
public static class StateMachineAnalyzer
{
    /// <summary>
    /// Gets the <see cref="System.Type"/>'s declared process parameters.
    /// </summary>
    /// <param name="stateMachine">The type of the state machine.</param>
    /// <returns>The list containing <see cref="ProcessParameterAttribute"/>.</returns>
    public static IEnumerable<ProcessParameterAttribute> GetProcessParameters(this IStateMachine stateMachine)
    {
        if (stateMachine == null)
            throw new ArgumentNullException("stateMachine");

        // The machine must also implement IStateMachineInternal, because only that interface
        // exposes ProcessSteps and Transitions; any other implementation fails this cast.
        var internalStateMachine = (IStateMachineInternal)stateMachine;

        // A set is used so that the same parameter declared on several steps or transitions is
        // returned only once.
        var set = new HashSet<ProcessParameterAttribute>();
        set.Add(internalStateMachine.ProcessSteps.SelectMany(GetProcessParameters));
        set.Add(internalStateMachine.Transitions.SelectMany(GetProcessParameters));

        var result = set;

        // Each sub state machine is analysed by the same public method, so parameters from nested
        // machines at any depth end up in one result.
        foreach (IStateMachine subStateMachine in GetSubStateMachines(internalStateMachine))
        {
            result.Add(GetProcessParameters(subStateMachine));
        }

        return result;
    }

    internal static Type CreateClosedGenericType(this Type stateMachineType, Type openGenericType)
    {
        // The search starts at the base type, not at the type itself, and climbs until it reaches
        // the class that derives directly from StateMachineBase.
        var classDeclaration = stateMachineType.BaseType;

        while (classDeclaration != null
            && classDeclaration.BaseType != typeof(StateMachineBase))
        {
            classDeclaration = classDeclaration.BaseType;
        }

        // For example, if that class is Base<TState, TEvent> and the open type is FlowAnalyzer<,>,
        // the result is FlowAnalyzer<TState, TEvent>.
        var typeArguments = classDeclaration.GetGenericArguments();
        return openGenericType.MakeGenericType(typeArguments);
    }

    private static IEnumerable<ProcessParameterAttribute> GetProcessParameters(object instance)
    {
        // Uses the runtime type, with inherit: true, so attributes declared on base classes are
        // included as well.
        return instance.GetType().GetCustomAttributes<ProcessParameterAttribute>(inherit: true);
    }

    private static IEnumerable<IStateMachine> GetSubStateMachines(this IStateMachineInternal stateMachine)
    {
        foreach (IProcessStep processStep in stateMachine.ProcessSteps)
        {
            if (processStep.IsSubStateMachineProcessStep(out IStateMachine? subStateMachine))
                yield return subStateMachine;
        }
    }

    private static bool IsSubStateMachineProcessStep(this IProcessStep processStep, out IStateMachine? stateMachine)
    {
        Type type = processStep.GetType();
        while (!type.IsSubStateMachineType())
        {
            if (type.BaseType == null)
                break;

            type = type.BaseType;
        }

        if (type.IsSubStateMachineType())
        {
            // A new instance of the matched step type is created and asked for its sub state
            // machine; the step object passed in is not used for this.
            var subStateMachineProcessStep = (ISubStateMachineProcessStep)Mocks.MockFactory.CreateInstance(type);
            stateMachine = subStateMachineProcessStep.CreateSubStateMachineInstance();
            return true;
        }

        stateMachine = null;

        return false;
    }

    private static bool IsSubStateMachineType(this Type? type)
    {
        return type != null && typeof(ISubStateMachineProcessStep).IsAssignableFrom(type);
    }
}
