using Jaltalia.Data.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaltalia.Data.Server
{
	/// <summary>
	/// Represents a set of changes to be persisted by the CDC mechanism.
	/// </summary>
	public sealed class CdcChangeSet
	{
		internal CdcChangeSet(UpdateDatabase changes, string userIdentifier)
		{
			DatabaseName = changes.DatabaseName;
			// Keeps only the tables with values to log. The list is fixed here, so later changes
			// to the source do not reach the queued set.
			Changes = changes.Tables.Where(table => table.HasLogValues).ToList();
			// The time is taken when the set is queued, not when a provider writes it.
			ChangeDate = Jaltalia.Diagnostics.EnvironmentHelper.Now;
			UserIdentifier = userIdentifier;
		}

		/// <summary>
		/// Gets the name of the database the change set applies to.
		/// </summary>
		public string DatabaseName { get; }

		/// <summary>
		/// Gets a collection of records to be updated.
		/// </summary>
		public IList<UpdateTable> Changes { get; }

		/// <summary>
		/// Gets the user identifier of the client who initiated the changes.
		/// </summary>
		public string UserIdentifier { get; }

		/// <summary>
		/// Gets the date when all changes have been posted to the database.
		/// </summary>
		public DateTime ChangeDate { get; }

		/// <summary>
		/// Returns the <see cref="DatabaseName"/> followed by the <see cref="UserIdentifier"/> in parentheses.
		/// </summary>
		public override string ToString()
		{
			return this.DatabaseName + " (" + this.UserIdentifier + ")";
		}
	}
}
