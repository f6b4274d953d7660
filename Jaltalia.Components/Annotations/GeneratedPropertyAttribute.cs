/*
 * Declares a non-inherited class or struct attribute carrying one boolean option flag.
 */
using System;

namespace Jaltalia.Annotations
{
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
  public sealed class GeneratedPropertyAttribute : Attribute
  {
    public bool OnlySetAndFireIfNotEqual { get; set; }
  }
}
