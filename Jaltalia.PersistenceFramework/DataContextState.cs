namespace Jaltalia.PersistenceFramework
{	/// <summary>Defines the state of a <see cref="DataContext"/>.</summary>
	/// <summary>
	/// Default is 0, so an uninitialised field reads as Default.
	/// </summary>
	public enum DataContextState
	{	Default = 0,
		//	The rest of states are just for assertions etc.
		InCommit,
		Committed,
		InRollback,
		Disposed,
		Disposing,
		ReadOnly,
	}
}
