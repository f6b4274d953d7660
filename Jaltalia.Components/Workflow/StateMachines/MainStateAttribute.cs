using System;

namespace Jaltalia.Workflow.StateMachines
{
    /// <summary>
    /// Attribute to be applied on states in order to display them in the visualization of workflows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public sealed class MainStateAttribute : Attribute
    {
        /// <summary>
        /// The order to display states in the visualization of workflows.
        /// </summary>
        /// <value>The order.</value>
        public int Order { get; set; }
    }
}
