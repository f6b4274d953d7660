/*
 * Declares a non-inherited, single-use field attribute holding a header name, which the
 * constructor passes through JaltaliaAssert.EnsureNotNullOrWhiteSpace before storing.
 */
using System;

namespace Jaltalia.Annotations
{
  [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
  public sealed class KafkaHeaderAttribute : Attribute
  {
    public KafkaHeaderAttribute(string headerName)
    {
      HeaderName = JaltaliaAssert.EnsureNotNullOrWhiteSpace(headerName, nameof(headerName));
    }

    public string HeaderName { get; }
  }
}
