/*
 * Sends a call through a pooled WCF client and retries across endpoints on failure. Each attempt
 * takes a fresh wrapper from Manager, runs the callback (under cancellation when the request
 * supplies a token) and logs the result. Afterwards the wrapper is disposed, unless the result
 * type carries a stream. Exceptions are logged and passed to the wrapper, which decides whether
 * another attempt follows. Once the attempts run out, the last error is rethrown wrapped, and the
 * outer handler passes every escaping exception through ReviseException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Jaltalia.Diagnostics;
using Jaltalia.Gui;
using Jaltalia.ServiceModel;
using Jaltalia.ServiceModel.Internal;
using Jaltalia.Serialization.Internal;
using JetBrains.Annotations;

namespace Jaltalia.Messaging.Internal
{
	internal sealed class WcfServletConnection<TServerInterface>
				: WcfConnectionBase<TServerInterface>
		where TServerInterface : class
	{
		public WcfServletConnection()
			: base(null)
		{
		}

		internal static WcfServletConnection<TServerInterface> DefaultInstance { get; }
			= new WcfServletConnection<TServerInterface>();

		internal Task<TResult> InvokeAsync<TResult>(
				Func<TServerInterface, RequestExecutionInfo, Task<TResult>> callback,
				IMethodLogger methodLogger, WcfSessionToken sessionToken,
				RequestExecutionInfo executionInfo,
				Action<TServerInterface, RequestExecutionInfo>? cancel)
		{
			// Result logging is on, and failures go through the retry loop instead of ending it at
			// the first exception.
			return InvokeCoreAsync(callback, methodLogger, true, false, sessionToken,
					executionInfo, cancel);
		}

		private async Task<TResult> InvokeCoreAsync<TResult>(
				Func<TServerInterface, RequestExecutionInfo, Task<TResult>> callback,
				IMethodLogger? methodLogger, bool logResult, bool throwOnFirstException,
				WcfSessionToken sessionToken, RequestExecutionInfo executionInfo,
				Action<TServerInterface, RequestExecutionInfo>? cancel)
		{
			if (executionInfo == null)
				throw new ArgumentNullException(nameof(executionInfo));

			// A null session token falls back to Neutral, and a null logger falls back to
			// FallbackLogger.
			sessionToken ??= WcfSessionToken.Neutral;
			methodLogger ??= FallbackLogger;

			try
			{
				// Only requests that implement ICancelableRequest can be cancelled; all others use
				// CancellationToken.None, and the non-cancelable branch below is taken.
				CancellationToken cancellationToken =
						(executionInfo?.Request as ICancelableRequest)?.CancellationToken ??
						CancellationToken.None;

				cancellationToken.ThrowIfCancellationRequested();

				EnsureAtLeastOneEndpoint();

				Exception? error = null;

				// Two attempts per endpoint: with 3 endpoints, up to 6 attempts are made;
				// throwOnFirstException limits this to one.
				int maxRetryCount =
						throwOnFirstException ? 1 : Manager.EndpointCount * 2;

				using (WaitCursorOperation.Create())
				{
					for (int retryCount = 0; retryCount < maxRetryCount; ++retryCount)
					{
						using (WcfRequestOperation<TServerInterface> wcfRequestOperation =
								Manager.CreateWrapper(sessionToken))
						{
							TResult result;

							try
							{
								methodLogger.EndpointAddress =
										wcfRequestOperation.Client.EndpointAddress;

								WcfConnectionBase.SimulateNetworkLatency();

								if (cancellationToken.CanBeCanceled)
								{
									using IClientCancellationWrapper wrapper =
											ClientCancellationManager.WithCancellation(
													cancellationToken);

									result = await wrapper.ExecuteWithCancellation(
											executionInfo, Manager, wcfRequestOperation,
											callback, cancel).ConfigureAwait(false);
								}
								else
								{
									result = await callback(
											wcfRequestOperation.ServerInterface,
											executionInfo).ConfigureAwait(false);
								}

								if (logResult)
								{
									methodLogger.LogResult(result);
								}

								// The stream inside a result is still read after return, so the
								// client must not be disposed when the using block ends.
								bool containsStream = TypeInfo.Get(typeof(TResult)).ContainsStream;

								if (containsStream)
								{
									wcfRequestOperation.SuppressDisposeWcfClient();
								}

								return result;
							}
							catch (Exception exception)
							{
								methodLogger.LogError(exception);

								error = exception;

								// When HandleException returns true, the loop moves on to a new
								// wrapper; when it returns false, the original exception leaves at
								// once.
								if (!wcfRequestOperation.HandleException(exception, sessionToken))
								{
									throw;
								}
							}
						}
					}
				}

				// Only reached after every attempt failed and was handled, so error holds the last
				// exception.
				throw error!.WrapWithClone();
			}
			catch (Exception exception)
			{
				methodLogger.LogError(exception);

				Exception revisedException =
						ReviseException(exception);

				// When ReviseException returns the same instance, throw; keeps the original stack
				// trace.
				if (ReferenceEquals(revisedException, exception))
				{
					throw;
				}

				throw revisedException;
			}
		}
	}
}
