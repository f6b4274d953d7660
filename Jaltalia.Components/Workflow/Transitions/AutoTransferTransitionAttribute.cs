/*
 * Marker for transition classes that the state machine applies automatically.
 */
using System;

namespace Jaltalia.Workflow.Transitions
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class AutoTransferTransitionAttribute : Attribute
    {
    }
}
