/*
 * Cancelable event data carrying the entity to be checked; handlers set Cancel to veto.
 */
using System.ComponentModel;
using Jaltalia.PersistenceFramework;

namespace Jaltalia.Windows.Forms.Internal
{
	public sealed class CheckEntityEventArgs : CancelEventArgs
	{
		public IBusinessEntity Entity { get; }

		internal CheckEntityEventArgs(IBusinessEntity entity) => Entity = entity;
	}
}
