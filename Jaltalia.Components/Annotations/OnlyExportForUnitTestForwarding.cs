/*
 * Lists forwarding modes; None is zero, so it is the attribute's default.
 */
namespace Jaltalia.Annotations
{
  public enum OnlyExportForUnitTestForwarding
  {
    None = 0,
    SameAssembly = 1,
    SameAssemblyAndNamespace = 2,
  }
}
