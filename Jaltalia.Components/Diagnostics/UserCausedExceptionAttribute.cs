/*
 * A marker attribute without data that can only be placed on classes.
 */
namespace Jaltalia.Diagnostics
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class UserCausedExceptionAttribute : Attribute
    {
    }
}
