/*
 * Defines an internal namespace string constant for generic collection contracts.
 */
namespace Jaltalia.Collections.Generic
{
  static class GenericContract
  {
    internal const string Namespace = "http://jaltalia.example/Jaltalia/Collections/Generic";
  }
}
