/*
 * Marks the process step class used for an initial state.
 */
using System;

namespace Jaltalia.Workflow.ProcessSteps
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class InitialProcessStepAttribute: Attribute
    {
    }
}
