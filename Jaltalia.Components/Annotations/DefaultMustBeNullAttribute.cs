/*
 * Declares an empty marker attribute, allowed once per generic type parameter.
 */
using System;

namespace Jaltalia.Annotations
{
  [AttributeUsage(AttributeTargets.GenericParameter, AllowMultiple = false)]
  public sealed class DefaultMustBeNullAttribute : Attribute
  {
  }
}
