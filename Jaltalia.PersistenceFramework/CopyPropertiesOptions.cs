/*
 * Bit flags for property copying; both set gives 3.
 */
using System;

namespace Jaltalia.PersistenceFramework
{	[Flags]
	public enum CopyPropertiesOptions
	{	None = 0,
		IgnoreDefaultValuesFromSource = 0b1,
		DoNotThrowIfNothingInCommon = 0b10,
	}
}
