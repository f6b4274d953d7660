/*
 * Attribute tagging a class with one or more ServiceRepositoryEntryType values; it may be repeated
 * on a class and is not inherited by subclasses.
 */
using System;

namespace Jaltalia.Messaging.Internal
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ExecutionContextAttribute : Attribute
    {
        public ServiceRepositoryEntryType ExecutionType { get; }

        public ExecutionContextAttribute(ServiceRepositoryEntryType executionType) => ExecutionType = executionType;
    }
}
