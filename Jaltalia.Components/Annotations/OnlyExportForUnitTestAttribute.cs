/*
 * Declares a non-inherited, single-use marker for constructors, methods, properties, fields and
 * events, with a forwarding mode that defaults to None.
 */
using System;

namespace Jaltalia.Annotations
{
  [AttributeUsage(
    AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event,
    AllowMultiple = false,
    Inherited = false)]
  public sealed class OnlyExportForUnitTestAttribute : Attribute
  {
    public OnlyExportForUnitTestForwarding Forwarding { get; set; }
  }
}
