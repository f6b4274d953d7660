/*
 * Declares an empty, non-inherited, single-use marker attribute for methods.
 */
using System;

namespace Jaltalia.Annotations
{
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
  public sealed class ReturnMayBeIgnoredAttribute : Attribute
  {
  }
}
