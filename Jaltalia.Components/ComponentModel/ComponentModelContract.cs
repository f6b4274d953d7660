/*
 * Defines the namespace string that SortDirection uses for its data contract.
 */
namespace Jaltalia.ComponentModel
{
  public static class ComponentModelContract
  {
    public const string Namespace = "http://jaltalia.example/ComponentModel";
  }
}
