using System;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;

namespace Jaltalia.Mocks
{
	/// <summary>
	/// Initializes and cleans the Session mocks.
	/// </summary>
	public static class SessionMockHelper
	{
		/// <summary>
		/// Only one previous context is kept. Calling Initialize twice before Cleanup overwrites
		/// it, so Cleanup then restores the context that was current at the second call.
		/// </summary>
		private static HttpContext? oldContext;
		private const int twentyMinutes = 20;

		/// <summary>
		/// Initializes the Mock for the current <see cref="HttpContext"/>.
		/// </summary>
		public static void Initialize()
		{
			using (var sw = new StringWriter(CultureInfo.CurrentCulture))
			{
				Initialize(new HttpContext(new SimpleWorkerRequest("/webapp", @"c:\inetpub\wwwroot\webapp\", "default.aspx", "", sw)));
			}
		}

		/// <summary>
		/// Initializes the Mock for the current <see cref="HttpContext"/>.
		/// </summary>
		/// <param name="httpRequest">A simulated request, most useful to test that the API can correctly handle a specified URL.</param>
		/// <remarks>
		/// This constructor can be used to test <see cref="HttpContext"/>'s behavior under different circumstances. For instance, a test could simulate an
		/// <see cref="HttpRequest"/> which is specified to use an authentication, in order to test the behavior of a module designed to handle this type of authentication. <paramref name="httpRequest"/> is
		/// required and cannot be <see langword="null" />.
		/// </remarks>
		public static void Initialize(HttpRequest httpRequest)
		{
			Initialize(new HttpContext(httpRequest,
				new HttpResponse(new StringWriter(CultureInfo.CurrentCulture))));
		}

		private static void Initialize(HttpContext httpContext)
		{
			oldContext = HttpContext.Current;
			// Each call creates a new session with a fresh GUID ID, no items, a 20-minute timeout,
			// cookie mode and in-process mode. The session is marked new and is writable.
			SessionStateUtility.AddHttpSessionStateToContext(httpContext, new HttpSessionStateContainer(
				Guid.NewGuid().ToString(), new SessionStateItemCollection(), new HttpStaticObjectsCollection(),
				twentyMinutes, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));

			// The context becomes current only after its session is attached, so code reading
			// HttpContext.Current always finds a session.
			HttpContext.Current = httpContext;
		}

		/// <summary>
		/// Cleans the Session mock.
		/// </summary>
		public static void Cleanup()
		{
			// oldContext is not cleared, so calling Cleanup again sets the same context again.
			HttpContext.Current = oldContext;
		}
	}
}
