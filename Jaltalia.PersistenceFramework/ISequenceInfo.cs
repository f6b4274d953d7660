/*
 * Describes a database sequence by schema and name and yields its next value.
 */
using System;

namespace Jaltalia.PersistenceFramework
{	public interface ISequenceInfo
	{	String SchemaName { get; }
		String SequenceName { get; }
		bool IsGuidSequence { get; }

		#region Methods
		object GetNextValue();
		#endregion
	}
}
