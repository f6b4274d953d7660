/*
 * Bit flags for faster context work; All sets both bits, value 3.
 */
using System;

namespace Jaltalia.PersistenceFramework
{	[Flags]
	public enum DataContextSpeedOptions
	{	None = 0,
		SuppressPropertyChangedEvents = 0b1,
		SkipLoadingReferencesForNewEntities = 0b10,
		All = SuppressPropertyChangedEvents | SkipLoadingReferencesForNewEntities,
	}
}
