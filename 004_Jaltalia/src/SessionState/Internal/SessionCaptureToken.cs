using System;
using System.Runtime.Remoting.Messaging;


namespace Jaltalia.SessionState.Internal
{
	internal sealed class SessionCaptureToken : IDisposable
	{
		internal SessionCaptureToken(ISession? session)
		{
			// The logical call context flows to tasks and threads started afterwards on this path.
			CallContext.LogicalSetData(sessionSlotName, session);
		}


		internal static ISession? Current
		{
			get { return (ISession?)CallContext.LogicalGetData(sessionSlotName); }
		}


		void IDisposable.Dispose()
		{
			// Clears the slot, so SessionContext falls back to the initialized session.
			CallContext.LogicalSetData(sessionSlotName, null);
		}


		private const string sessionSlotName = "SessionContext.Session";
	}
}
