/*
 * Declares an empty marker attribute that may be placed on parameters.
 */
using System;

namespace Jaltalia.Annotations
{
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class ValidatedNotNullAttribute : Attribute
  {
  }
}
