using System;
using System.Runtime.Remoting.Messaging;


namespace Jaltalia.SessionState.Internal
{
	internal sealed class SessionCaptureToken : IDisposable
	{
		internal SessionCaptureToken(ISession? session)
		{
			// The logical call context flows to tasks and threads started afterwards on this path.
			previousSession = Current;
			CallContext.LogicalSetData(sessionSlotName, session);
		}


		internal static ISession? Current
		{
			get { return (ISession?)CallContext.LogicalGetData(sessionSlotName); }
		}


		void IDisposable.Dispose()
		{
			// Restores the slot to the session captured before this one, if any; when none, SessionContext falls back to the initialized session.
			CallContext.LogicalSetData(sessionSlotName, previousSession);
		}


		private const string sessionSlotName = "SessionContext.Session";

		private readonly ISession? previousSession;
	}
}
