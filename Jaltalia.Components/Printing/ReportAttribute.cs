/*
 * Marks a class as a report for objects of a given type, optionally under a named layout; several
 * can be placed on one class.
 */
namespace Jaltalia.Printing
{
    using System;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ReportAttribute : Attribute
    {
        #region Standard process.
        public ReportAttribute(Type objectType, string? layout)
            : this(objectType)
        {
            this.Layout = layout;
        }

        public ReportAttribute(Type objectType)
        {
            ObjectType = objectType;
        }

        #endregion
        public Type ObjectType { get; }
        public string? Layout { get; }
    }
}
