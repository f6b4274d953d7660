/*
 * Checks state machine definitions, either one generic machine or all machine types of an
 * assembly. ValidateAll passes every type assignable to IStateMachine to HasErrors, which, for
 * each sealed type, builds a validator type through StateMachineAnalyzer from the open
 * StateMachineValidator<,> and runs it on a fresh machine instance. WorkflowExceptions from
 * validation are collected and thrown together as one AggregateException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

using Jaltalia.Workflow.Validation.Internal;

namespace Jaltalia.Workflow.StateMachines
{
    public static class StateMachineValidator
    {
        public static void Validate<TStateEnum, TEventEnum>(IStateMachine<TStateEnum, TEventEnum> stateMachine)
            where TStateEnum : struct, Enum
            where TEventEnum : struct, Enum
        {
            var stateMachineValidator = new StateMachineValidator<TStateEnum, TEventEnum>();
            stateMachineValidator.Validate(stateMachine);
        }

        public static void ValidateAll(Assembly assembly)
        {
            if (assembly is null)
                throw new ArgumentNullException(nameof(assembly));
            // IsAssignableFrom also lets interfaces and abstract classes through; HasErrors skips
            // every type that is not sealed.
            if (HasErrors(assembly.GetTypes().Where(typeof(IStateMachine).IsAssignableFrom), out var validationErrors))
                throw new AggregateException("", validationErrors);
        }

        /// <summary>
        /// Returns true with a non-empty list when any validation failed, otherwise false with the
        /// list set to null. Only WorkflowException is caught; any other exception, such as one
        /// thrown while creating a machine, ends the loop and propagates.
        /// </summary>
        internal static bool HasErrors(IEnumerable<Type> stateMachineTypes, [MaybeNullWhen(false)] [NotNullWhen(true)] out List<Exception> validationErrors)
        {
            validationErrors = new List<Exception>();
            foreach (var stateMachineType in stateMachineTypes)
            {
                if (stateMachineType.IsSealed) // Only try to validate sealed, e.g. no abstract base, because else developers can't get rid of incorrect errors when refactoring
                {
                    var validator = (IStateMachineValidator)Activator.CreateInstance(StateMachineAnalyzer.CreateClosedGenericType(stateMachineType, typeof(StateMachineValidator<,>)));
                    try
                    {
                        // Each sealed machine type needs a public parameterless constructor for
                        // Activator.CreateInstance.
                        validator.Validate((IStateMachine)Activator.CreateInstance(stateMachineType));
                    }
                    catch (WorkflowException ex)
                    {
                        validationErrors.Add(ex);
                    }
                }
            }
            if (validationErrors.Count == 0)
                validationErrors = null;
            return validationErrors != null;
        }
    }
}
