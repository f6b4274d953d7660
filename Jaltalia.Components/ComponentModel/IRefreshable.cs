/*
 * Defines a refresh operation plus a flag telling whether disposal happened.
 */
namespace Jaltalia.ComponentModel
{
  public interface IRefreshable
  {
    void Refresh();
    bool WasDisposed { get; }
  }
}
