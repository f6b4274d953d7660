/*
 * Builds a graph description of a state machine's topology. CreateGraphFile instantiates the
 * machine type, and CreateGraph adds the graph-wide settings, one node per state, and one edge or
 * edge group per transition. The finished graph is saved, and the string returned by saving is
 * passed back to the caller. Transitions with several possible targets are drawn through an extra
 * node so that each target's condition can label its own edge.
 */
using Jaltalia.Diagnostics;
using Jaltalia.Visualization;
using Jaltalia.Visualization.Internal;
using Jaltalia.Workflow.StateMachines;
using Jaltalia.Workflow.Transitions;
using Jaltalia.Workflow.Transitions.Internal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaltalia.Workflow.Visualization;

/// <summary>
/// Creates graph for state machine topology
/// </summary>
public static class StateMachineGraphCreator
{
    /// <summary>
    /// Creates the graph of the state machine pointed by the specified type.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <returns>
    /// The value returned when saving the graph to a file.
    /// </returns>
    public static string CreateGraphFile(Type type)
    {
        // The type needs a parameterless constructor and must implement IStateMachineInternal;
        // otherwise creation or the cast throws.
        var stateMachine = (IStateMachineInternal)Activator.CreateInstance(type)!;
        return stateMachine.CreateGraph().SaveToFile(null);
    }

    internal static Graph CreateGraph(this IStateMachineInternal stateMachine)
    {
        var graph = new Graph(stateMachine.GetType().Name);

        // One font object is added to the graph, to the default node attributes and to the default
        // edge attributes, so the labels, nodes and edges all share it.
        FontName fontName = new FontName("Tahoma");

        graph.Add(fontName);
        graph.NodeAttributes.Add(fontName);
        graph.EdgeAttributes.Add(fontName);

        graph.NodeAttributes.Add(new Shape(ShapeType.Ellipse));
        graph.Add(new TextLabel(stateMachine.CreateGraphLabel()));

        // Only states that appear in some transition become nodes; see GetNodes.
        foreach (var state in stateMachine.GetNodes())
        {
            graph.Add(new Node(state));
        }

        foreach (var transition in stateMachine.Transitions)
        {
            // More than one possible target is drawn through an intermediate node; a single target
            // is drawn as one direct edge.
            if (transition.PossibleTargetStateNames.Count() > 1)
            {
                AddComplexTransition(graph, transition);
            }
            else
            {
                AddSimpleTransition(graph, transition);
            }
        }

        return graph;
    }

    private static void AddComplexTransition(Graph graph, ITransition transition)
    {
        var lineColor = transition.GetColor();

        // The intermediate node's id joins the source state and the transition name, for example
        // "Open_Approve", so transitions with the same name leaving different states do not share
        // a node.
        string stateId = transition.SourceStateName + "_" + transition.Name;

        graph.Add(new Node(stateId,
            new Shape(ShapeType.Rectangle),
            new FillColor(lineColor),
            new TextLabel(transition.Name)));

        graph.Add(new Edge(transition.SourceStateName, stateId,
            new TextLabel(transition.EventName),
            new LineColor(lineColor)));

        foreach (string possibleTargetState in transition.PossibleTargetStateNames)
        {
            // Each branch edge is labelled with the condition the transition reports for that
            // target and keeps the transition's colour.
            graph.Add(new Edge(stateId, possibleTargetState,
                new TextLabel(transition.GetTargetStateCondition(possibleTargetState)),
                new LineColor(lineColor)));
        }
    }

    private static void AddSimpleTransition(Graph graph, ITransition transition)
    {
        graph.Add(new Edge(transition.SourceStateName, transition.PossibleTargetStateNames.First(),
            new TextLabel(transition.EventName),
            new LineColor(transition.GetColor())));
    }

    private static GraphColor GetColor(this ITransition transition)
    {
        // Auto-transfer transitions are drawn in blue and all others in black.
        return transition.IsAutoTransferTransition() ? GraphColor.Blue : GraphColor.Black;
    }

    private static IEnumerable<string> GetNodes(this IStateMachineInternal stateMachine)
    {
        IEnumerable<string> sourceStates = stateMachine.Transitions.Select(transition => transition.SourceStateName);
        IEnumerable<string> targetStates = stateMachine.Transitions.SelectMany(transition => transition.PossibleTargetStateNames);

        // Union removes duplicates, so a state that is both a source and a target yields a single
        // node.
        return sourceStates.Union(targetStates);
    }

    private static string CreateGraphLabel(this IStateMachineInternal stateMachine)
    {
        string name = stateMachine.GetType().Name;
        return $"{name}, {EnvironmentHelper.Now}, {EnvironmentHelper.UserFullName}";
    }
}
