/*
 * Declares an empty, non-inherited, single-use marker attribute for methods or properties.
 */
using System;

namespace Jaltalia.Annotations
{
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
  public sealed class MayOmitBaseMethodCallAttribute : Attribute
  {
  }
}
