/*
 * Declares an empty, non-inherited marker attribute for classes, usable once per class.
 */
using System;

namespace Jaltalia.Annotations
{
  [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
  public sealed class DoNotSimplifyMemberAccessAttribute : Attribute
  {
  }
}
