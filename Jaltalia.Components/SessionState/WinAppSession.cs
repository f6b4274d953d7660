/*
 * Process-local session backed by a ConcurrentDictionary. A missing key reads as null and Abandon
 * does nothing. Capture returns the same instance, so captured contexts share it and see later
 * writes. Id is a new GUID string per instance, and Host is the machine name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Jaltalia.Diagnostics;

namespace Jaltalia.SessionState
{
	public sealed class WinAppSession : ISession
	{
		public object? this [string name]
		{
			get
			{
				sessionValues.TryGetValue(name, out var value);

				return value;
			}
			set
			{
				sessionValues[name] = value;
			}
		}


		/// <summary>
		/// A separate lock object that the dictionary operations themselves never take.
		/// </summary>
		public object SyncRoot { get; } = new object();

		public void Remove(string name)
		{
			sessionValues.TryRemove(name, out _);
		}

		public void Abandon()
		{}

		public ISession Capture()
		{
			return this;
		}


		public bool HasSession { get { return true; } }

		public ICollection<string> Keys
		{
			get { return sessionValues.Keys; }
		}

		public string Id { get; } = EnvironmentHelper.NewGuidString(true);

		public string Host { get { return Environment.MachineName; } }


		private readonly ConcurrentDictionary<string, object?> sessionValues = new ConcurrentDictionary<string, object?>();
	}
}
