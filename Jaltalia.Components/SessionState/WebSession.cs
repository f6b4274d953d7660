/*
 * ISession over the current HTTP request's session state. Members that go through the private
 * Session property throw InvalidOperationException when no request session exists. Capture copies
 * every value into a CapturedSession, so the copy stays readable after the request ends. Keys
 * returns a new list, not a live view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Jaltalia.SessionState.Internal;


namespace Jaltalia.SessionState
{
	public sealed class WebSession : ISession
	{
		public object? this [string name]
		{
			get { return Session[name]; }
			set { Session[name] = value; }
		}

		public object SyncRoot
		{
			get { return Session.SyncRoot; }
		}

		public void Remove(string name)
		{
			Session.Remove(name);
		}

		public void Abandon()
		{
			Session.Abandon();
		}

		public ISession Capture()
		{
			// The null-forgiving operator only silences the compiler; null values are copied as
			// null.
			return new CapturedSession(Session.Keys.OfType<string>().ToDictionary(key => key, key => this[key]!), Id, Host);
		}


		public bool HasSession
		{
			get { return HttpContext.Current != null && HttpContext.Current.Session != null; }
		}

		public ICollection<string> Keys
		{
			get { return Session.Keys.OfType<string>().ToList(); }
		}

		public string Id
		{
			get { return Session.SessionID; }
		}

		public string Host
		{
			// Reads the request directly, so without a current HttpContext this throws
			// NullReferenceException rather than InvalidOperationException.
			get { return HttpContext.Current.Request.Url.Host; }
		}


		private HttpSessionState Session
		{
			get
			{
				if (!HasSession)
					throw new InvalidOperationException(ComponentErrors.NoSession);

				return HttpContext.Current.Session;
			}
		}
	}
}
