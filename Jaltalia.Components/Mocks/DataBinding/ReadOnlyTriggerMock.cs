/*
 * Trigger stub that only records whether Execute ran; StateChanged ignores subscriptions, and
 * Dispose does nothing.
 */
using System;

using Jaltalia.Gui;

namespace Jaltalia.Mocks.DataBinding
{
	public sealed class ReadOnlyTriggerMock : IReadOnlyTrigger
	{
		public bool WasExecuted { get; set; }

		public void Execute()
		{
			WasExecuted = true;
		}

		#region IEventTrigger Members

		public event EventHandler StateChanged
		{
			add { }
			remove { }
		}

		public bool IsExecuting { get; set; }

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}
}
