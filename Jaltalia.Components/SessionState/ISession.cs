/*
 * Key/value session store with an id and host, implemented for web requests, desktop processes and
 * captured snapshots.
 */
using System.Collections.Generic;


namespace Jaltalia.SessionState
{
	public interface ISession
	{
		object? this [string name] { get; set; }

		void Remove(string name);

		void Abandon();
		
		object SyncRoot { get; }

		ISession Capture();


		bool HasSession { get; }

		ICollection<string> Keys { get; }

		string Id { get; }

		string Host { get; }
	}
}
