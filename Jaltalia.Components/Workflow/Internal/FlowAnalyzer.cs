/*
 * Works out which states a state machine instance can still reach, or must pass through, before
 * its final state. GetAllPathsFromCurrentToFinal resolves the machine for the instance and parses
 * its current state name. A depth-first search then records every cycle-free path to the final
 * state. The intersection of these paths gives the mandatory states and their union gives the
 * possible ones; main states are that union filtered and sorted by MainStateAttribute. The
 * explicit IFlowAnalyzer members box the results as Enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jaltalia.Workflow.Persistence;
using Jaltalia.Workflow.StateMachines;
using Jaltalia.Workflow.StateMachines.Internal;

namespace Jaltalia.Workflow.Internal
{
    internal sealed class FlowAnalyzer<TStateEnum, TEventEnum> : IFlowAnalyzer
        where TStateEnum : struct, Enum
        where TEventEnum : struct, Enum
    {
        /// <summary>
        /// Diese Methode gibt alle Zustände zurück, die bei jedem zukünftigen Pfad von einem Statusautomaten vorhanden sein werden.
        /// </summary>
        private IEnumerable<TStateEnum> GetMandatoryFutureStates(IStateMachineInstance stateMachineInstance)
        {
            var pathsToGoal = GetAllPathsFromCurrentToFinal(stateMachineInstance);
            return IntersectStates(pathsToGoal);
        }

        /// <summary>
        /// Diese Methode gibt alle Zustände zurück, die bei den zukünftigen Pfaden von einem Statusautomaten vorhanden sein könnten.
        /// </summary>
        private IEnumerable<TStateEnum> GetAllFutureStates(IStateMachineInstance stateMachineInstance)
        {
            var allPathsToGoal = GetAllPathsFromCurrentToFinal(stateMachineInstance);
            return UnionStates(allPathsToGoal);
        }

        /// <summary>
        /// Diese Methode gibt alle mit <see cref="MainStateAttribute"/> annotierten Zustände zurück,
        /// die bei den zukünftigen Pfaden von einem Statusautomaten vorhanden sein könnten.
        /// Die Zustände werden aufsteigend nach <see cref="MainStateAttribute.Order"/> der zugehörigen Attribute sortiert.
        /// </summary>
        private IEnumerable<TStateEnum> GetAllMainFutureStatesOrdered(IStateMachineInstance stateMachineInstance)
        {
            // Tuples pair each possible state with its attribute so that states without one can be
            // dropped before sorting; OrderBy is stable, so states with equal Order keep their
            // first-seen order from the union.
            return GetAllFutureStates(stateMachineInstance)
                .Select(GetMainStateAttributeOrDefault)
                .Where(tuple => tuple.Item2 != null)
                .OrderBy(tuple => tuple.Item2!.Order)
                .Select(tuple => tuple.Item1);
        }

        IEnumerable<Enum> IFlowAnalyzer.GetMandatoryFutureStates(IStateMachineInstance stateMachineInstance)
            => GetMandatoryFutureStates(stateMachineInstance).Cast<Enum>();

        IEnumerable<Enum> IFlowAnalyzer.GetAllFutureStates(IStateMachineInstance stateMachineInstance)
            => GetAllFutureStates(stateMachineInstance).Cast<Enum>();

        IEnumerable<Enum> IFlowAnalyzer.GetAllMainFutureStatesOrdered(IStateMachineInstance stateMachineInstance)
            => GetAllMainFutureStatesOrdered(stateMachineInstance).Cast<Enum>();

        private static (TStateEnum, MainStateAttribute?) GetMainStateAttributeOrDefault(TStateEnum state)
        {
            // The enum member's field is found by the value's name, and only an attribute declared
            // directly on that field counts.
            MainStateAttribute? attr = typeof(TStateEnum).GetField(state.ToString()).GetCustomAttributes<MainStateAttribute>(false)
                .FirstOrDefault();
            return (state, attr);
        }

        private List<IEnumerable<TStateEnum>> GetAllPathsFromCurrentToFinal(IStateMachineInstance stateMachineInstance)
        {
            var sm = (IStateMachine<TStateEnum, TEventEnum>)StateMachineFactory.Get(stateMachineInstance);
            // Enum.Parse throws if the stored current state name is not a member of TStateEnum.
            var currentState = (TStateEnum)Enum.Parse(typeof(TStateEnum), stateMachineInstance.CurrentStateName);

            List<IEnumerable<TStateEnum>> allPaths = new List<IEnumerable<TStateEnum>>();

            Stack<TStateEnum> stack = new Stack<TStateEnum>();
            stack.Push(currentState);
            FindAllPathsToFinalState(sm, stack, allPaths);

            return allPaths;
        }

        private static IEnumerable<TStateEnum> IntersectStates(IEnumerable<IEnumerable<TStateEnum>> paths)
        {
            // With no paths, FirstOrDefault yields null and the result is empty. Example: paths
            // [B, D] and [C, D] intersect to {D}, while UnionStates gives B, D, C. Intersecting
            // the first path with itself only removes duplicates, and the result stays deferred
            // until enumerated.
            IEnumerable<TStateEnum> intersect = paths.FirstOrDefault() ?? Enumerable.Empty<TStateEnum>();
            foreach (var path in paths)
            {
                intersect = intersect.Intersect(path);
            }

            return intersect;
        }

        private static IEnumerable<TStateEnum> UnionStates(List<IEnumerable<TStateEnum>> paths)
        {
            return paths.SelectMany(path => path).Distinct().ToList();
        }

        private void FindAllPathsToFinalState(IStateMachine<TStateEnum, TEventEnum> stateMachine, Stack<TStateEnum> currentPath,
            List<IEnumerable<TStateEnum>> allPaths)
        {
            if (currentPath.Peek().CompareTo(stateMachine.GetFinalState()) == 0)
            {
                // Enumerable.Reverse turns the stack's top-first order into start-first order, and
                // Skip(1) drops the current state. Each path therefore lists the states still to
                // come and ends with the final state. If the instance already sits in the final
                // state, the single recorded path is empty.
                allPaths.Add(currentPath.Reverse().Skip(1).ToList());
                return;
            }

            foreach (var successor in stateMachine.GetSuccessors(currentPath.Peek()))
            {
                // Skipping states already on the stack keeps every path cycle-free and ends the
                // recursion on looping graphs; the Pop after the call restores the stack for the
                // next successor.
                if (!currentPath.Contains(successor))
                {
                    currentPath.Push(successor);
                    FindAllPathsToFinalState(stateMachine, currentPath, allPaths);
                    currentPath.Pop();
                }
            }
        }
    }
}
