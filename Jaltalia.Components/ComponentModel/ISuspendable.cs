/*
 * Defines suspend and resume operations with a flag reporting the current state.
 */
namespace Jaltalia.ComponentModel
{
  public interface ISuspendable
  {
    void Suspend();
    void Resume();
    bool IsSuspended { get; }
  }
}
