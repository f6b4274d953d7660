using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Jaltalia.Web
{
	/// <summary>
	/// Provides a custom web client which extends the <see cref="WebClient"/>.
	/// </summary>
	[SuppressMessage("Style", "KR1012:Classes should be sealed.")]
	public class JaltaliaWebClient : WebClient
	{
		/// <summary>
		/// One container per client, so cookies from earlier responses are sent with later requests
		/// of the same instance.
		/// </summary>
		private readonly CookieContainer cookies = new CookieContainer();

		/// <summary>
		/// Initializes a new instance of the <see cref="JaltaliaWebClient"/> class.
		/// </summary>
		public JaltaliaWebClient()
		{
			// The default of 30 seconds applies to every request created by this client.
			Timeout = TimeSpan.FromSeconds(30); // 30 Sekunden
		}

		/// <summary>
		/// Gets the timeout for the web client.
		/// </summary>
		public TimeSpan Timeout { get; set; }

		/// <summary>
		/// Returns a <see cref="WebRequest"/> object for the specified resource.
		/// </summary>
		/// <param name="address">A <see cref="Uri"/> that identifies a resource.</param>
		/// <returns></returns>
		protected override WebRequest GetWebRequest(Uri address)
		{
			var req = base.GetWebRequest(address);

			if (req is HttpWebRequest httpRequest)
			{
				// Only HTTP requests take a cookie container; other request types still get the
				// timeout.
				httpRequest.CookieContainer = cookies;
			}

			// Converted to whole milliseconds for WebRequest.Timeout; a value above int range
			// overflows the cast.
			req.Timeout = (int) Timeout.TotalMilliseconds;
			return req;
		}

		private static TResult Invoke<TResult>([NotNull, InstantHandle] Func<string, TResult> callback, [CanBeNull] string address)
		{
			try
			{
				return callback.Invoke(address!);
			}
			catch (WebException exception)
			{
				// Only timeouts become TimeoutException; all other WebExceptions are rethrown
				// unchanged with their stack.
				if (exception.Status == WebExceptionStatus.Timeout)
				{
					throw new TimeoutException(exception.Message, exception);
				}

				throw;
			}
		}

		/// <inheritdoc />
		public byte[] UploadValues([CanBeNull] string address, [CanBeNull] string method, [CanBeNull] NameValueCollection data)
		{
			// The lambda ignores its argument and captures address, method and data directly.
			return Invoke(_ => base.UploadValues(address, method, data), address);
		}

		/// <inheritdoc />
		public new byte[] DownloadData([CanBeNull] string address)
		{
			return Invoke(base.DownloadData, address);
		}

		/// <inheritdoc />
		public new string DownloadString([CanBeNull] string address)
		{
			return Invoke(base.DownloadString, address);
		}
	}
}
