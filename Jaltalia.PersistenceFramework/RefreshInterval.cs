namespace Jaltalia.PersistenceFramework
{	public enum RefreshInterval
	{	Default = 0,
		/// <summary>
		/// Default is 0; only append, since values come from position.
		/// </summary>
		Never,
		Seconds,
		Minutes,
		Hours,
		SetupDefault, //	new in 4.1
		MasterDefault, //	new in 4.1
	}
}
