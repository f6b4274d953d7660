namespace Jaltalia.PersistenceFramework
{	/// <summary>Defines the supported actions taking place in a <see cref="DataContext"/>.</summary>
	/// <summary>
	/// Order counts: None must stay 0, and the rest take their values from position, so only
	/// append.
	/// </summary>
	public enum DataContextAction
	{	/// <summary>Used for notification of internal state changes.</summary>
		None = 0,
		/// <summary>Notify about <see cref="DataContext.Current">Current</see> context changed.</summary>
		ChangingContextChanged,
		/// <summary>Notify about committed data has changed.</summary>
		CommittedDataChanged,
		/// <summary>Notify user about the necessity before a commit is started.</summary>
		PrepareCommit,
		/// <summary>Notify user about a commit had processed, but not accepted changes.</summary>
		CommitTemporary,
		/// <summary>Notify user about a commit has been finished and accepted changes.</summary>
		CommitFinal,
		/// <summary>Notify user about the necessity before a rollback is started.</summary>
		PrepareRollback,
		/// <summary>Notify user about a rollback has been started).</summary>
		Rollback,
		/// <summary>Notify user about the <see cref="DataContext"/> has been disposed.</summary>
		Disposed,
		/// <summary>Notify user about all optimistic locks are (about to be) released.</summary>
		ReleaseLocks,
		/// <summary>Notify user about an new entity has been added.</summary>
		Added,
		/// <summary>Notify user about an entity has been removed.</summary>
		Removed,
		/// <summary>Notify user about context acquired a lock for an entity.</summary>
		LockAcquired,
		/// <summary>Notify user about context released a lock for an entity.</summary>
		LockReleased,
		/// <summary>Notify user about an entity has rolled back to a savepoint (not fired for final rollback).</summary>
		SavePointRollback,
		/// <summary>Notify user about that a context has been refreshed.</summary>
		Refresh,
	}
}
