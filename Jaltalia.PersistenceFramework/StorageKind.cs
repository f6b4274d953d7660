using System;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework
{	[Flags]
	public enum StorageKind
	{	None = 0,

		/// <summary>
		/// Flags; Table and None both equal 0, so Table cannot be found with HasFlag.
		/// </summary>
		IsReadOnly = 0b1,
		IsView = 0b10,

		/// <summary>An entity has not been read from a database.</summary>
		Table = 0,
		/// <summary>An entity has not been read from a database, but its data resides in a database table.</summary>
		ReadOnlyTable = IsReadOnly,
		/// <summary>An entity is derived from an SQL view.</summary>
		WritableView = IsView,
		/// <summary>An entity is derived from an SQL view and its <see cref="IDataContextHelper.TableIdentifier"/> has been determined readable by <see cref="CodeNames.EntityViewAttribute"/>.</summary>
		View = ReadOnlyTable | WritableView,
	}
}
