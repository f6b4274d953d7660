/*
 * Resolves the active session: a session captured into the logical call context takes precedence
 * over the process-wide one set by Initialize. Null is returned when neither exists or HasSession
 * is false. Capture stores a snapshot until the returned token is disposed.
 */
using System;
using Jaltalia.SessionState.Internal;

namespace Jaltalia.SessionState
{
	public static class SessionContext
	{
		public static void Initialize(ISession session)
		{
			SessionContext.session = session ?? throw new ArgumentNullException("session");
		}


		static ISession? session;
		public static ISession? Session
		{
			get
			{
				var session = SessionCaptureToken.Current ?? SessionContext.session;

				return session != null && session.HasSession ? session : null;
			}
		}

		public static IDisposable Capture()
		{
			// When no session is active, null is captured, which hides the initialized session
			// until disposal.
			return new SessionCaptureToken(Session?.Capture());
		}
	}
}
