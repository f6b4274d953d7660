/*
 * Keeps a view model's entities unbound for the lifetime of the instance. Construction enters the
 * monitor, unbinds and refreshes the grids, and Dispose rebinds and leaves the monitor.
 */
using System;
using Jaltalia.Internal;

namespace Jaltalia.Windows.Forms.Internal
{
	internal sealed class UnbindEntitiesSwitch : IDisposable
	{
		private readonly ViewModelBase viewModelBase;
		private readonly ReentrancyMonitor temporaryUnbindMonitor;
		private bool wasDisposed;

		internal UnbindEntitiesSwitch(ViewModelBase viewModelBase, ReentrancyMonitor temporaryUnbindMonitor)
		{
			this.viewModelBase = viewModelBase;
			this.temporaryUnbindMonitor = temporaryUnbindMonitor;
			temporaryUnbindMonitor.Enter();

			viewModelBase.UnbindEntities(false);
			viewModelBase.TryRefreshGrids();
		}

		public void Dispose()
		{
			// Repeated calls do nothing, so the entities are rebound only once.
			if (wasDisposed)
				return;

			wasDisposed = true;
			viewModelBase.BindEntities();
			temporaryUnbindMonitor.Dispose();
		}
	}
}
