/*
 * Untyped view of a cache: its item count and a refresh call.
 */
namespace Jaltalia.PersistenceFramework.Internal
{	internal interface ICache
	{
		int Count { get; }

		#region Methods
		void Refresh();
		#endregion
	}
}
