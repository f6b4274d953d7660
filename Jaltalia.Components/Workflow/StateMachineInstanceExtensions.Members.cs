/*
 * Writes a named variable onto a state machine instance, reusing the first variable with that name
 * or creating one. It then records the change as an automatic tracking entry.
 */
using System.ComponentModel;
using Jaltalia.Workflow.Persistence;
using Jaltalia.Workflow.Tracking;

namespace Jaltalia.Workflow;

public static partial class StateMachineInstanceExtensions
{
    /// <summary>
    /// Sets the variable's text and type name, creating the variable on first use.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void SetVariable(this IStateMachineInstance stateMachineInstance, string variableName, string? value, string? valueTypeName)
    {
        if (stateMachineInstance == null)
            throw new ArgumentNullException(nameof(stateMachineInstance));

        // The == comparison is ordinal and case-sensitive; with duplicate names only the first
        // match is updated.
        IStateMachineVariable? variable = stateMachineInstance.Variables.FirstOrDefault(item => item.Name == variableName);
        if (variable == null)
        {
            variable = stateMachineInstance.CreateVariable();
            variable.Name = variableName;
        }

        variable.Value = value;
        variable.TypeName = valueTypeName;
        // Tracked every time, even when the value is null or unchanged.
        stateMachineInstance.Track(variableName, KindOfTracking.Automatic, TrackingCategory.VariableChanged, value);
    }
}
