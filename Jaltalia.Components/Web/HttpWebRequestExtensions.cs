using System;
using System.Net;
using System.Text;
using Jaltalia.Diagnostics;
using JetBrains.Annotations;

namespace Jaltalia.Web
{
	/// <summary>
	/// Provides methods which extend the abilities of the System.Net namespace.
	/// </summary>
	public static partial class HttpWebRequestExtensions
	{
		/// <summary>
		/// Shared logger for all extension methods of this class.
		/// </summary>
		private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(HttpWebRequestExtensions));

		/// <summary>
		/// Processes a GET request and get's its response as a string.
		/// </summary>
		/// <param name="request">GET request</param>
		/// <returns>Response of GET request as a string</returns>
		[Pure, NotNull]
		public static string GetString([NotNull] this HttpWebRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			// Overwrites any method already set on the request.
			request.Method = "GET";
			return GetResponseAsString(request);
		}

		/// <summary>
		/// Processes a POST request with data set and get's its response as a string.
		/// </summary>
		/// <param name="request">POST request</param>
		/// <param name="data">POST request's data</param>
		/// <returns>Response of POST request as a string</returns>
		[Pure, CanBeNull]
		public static string PostString([NotNull] this HttpWebRequest request, [NotNull] string data)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			request.Method = "POST";

			// The body is UTF-8 encoded and ContentLength is the byte count, not the character
			// count, which differs for non-ASCII text.
			byte[] bytes = Encoding.UTF8.GetBytes(data);
			request.ContentLength = bytes.Length;

			// The request stream must be written and closed before the response is read.
			using (var stream = request.GetRequestStream())
			{
				stream.Write(bytes, 0, bytes.Length);
			}

			return GetResponseAsString(request);
		}
	}
}
