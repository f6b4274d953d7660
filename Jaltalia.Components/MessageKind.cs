/*
 * Ranks message severity with gaps: None is 0, Warning 100, Error 200.
 */
namespace Jaltalia
{
  public enum MessageKind
  {
    None = 0,
    Warning = 100,
    Error = 200,
  }
}
