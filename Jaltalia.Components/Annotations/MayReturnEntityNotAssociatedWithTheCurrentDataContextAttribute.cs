using System;

namespace Jaltalia.Annotations
{
  /// <summary>
  /// Marker for methods and properties whose returned entity may belong to another data context than the caller's.
  /// It is not inherited.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
  public sealed class MayReturnEntityNotAssociatedWithTheCurrentDataContextAttribute : Attribute
  {
  }
}
