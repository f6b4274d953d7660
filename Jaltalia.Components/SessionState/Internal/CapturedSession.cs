/*
 * A detached session snapshot over a plain dictionary with a fixed id and host. HasSession is
 * always true and Capture returns the same instance. Writes change only the dictionary, and
 * SyncRoot is that dictionary. Remove and Abandon throw NotSupportedException.
 */
using System;
using System.Collections.Generic;


namespace Jaltalia.SessionState.Internal
{
	internal sealed class CapturedSession : ISession
	{
		internal CapturedSession(IDictionary<string, object?> session, string id, string host)
		{
			this.session = session;

			Id = id;
			Host = host;
		}


		/// <summary>
		/// With the Dictionary built by WebSession.Capture, a missing key returns
		/// null, as in a live session.
		/// </summary>
		public object? this [string name]
		{
			get { return session.TryGetValue(name, out var value) ? value : null; }
			set { session[name] = value; }
		}

		public object SyncRoot
		{
			get { return session; }
		}

		public void Remove(string name)
		{
			// A snapshot only supports reading and overwriting keys; removal is not supported.
			throw new NotSupportedException();
		}

		public void Abandon()
		{
			throw new NotSupportedException();
		}

		public ISession Capture()
		{
			return this;
		}


		public bool HasSession
		{
			get { return true; }
		}

		public ICollection<string> Keys
		{
			get { return session.Keys; }
		}

		public string Id { get; }

		public string Host { get; }


		private readonly IDictionary<string, object?> session;
	}
}
