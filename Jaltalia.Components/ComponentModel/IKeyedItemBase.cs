/*
 * Defines an item that exposes its key values as an object array.
 */
#region Imports

#endregion

namespace Jaltalia.ComponentModel
{
  public interface IKeyedItemBase
  {
    object[] Keys { get; }
  }
}
