/*
 * Serves requests that produce no reply: the caller only learns of success or a fault. Execute
 * builds a logger and a cancellation wrapper from the separate metadata and awaits ServiceMonitor,
 * which runs ExecuteCore on a pool thread through executeCore. ExecuteCore switches culture,
 * validates the request and runs its servlet; unlike the reply-returning hosts, no token
 * adjustment and no reply check happen. Cancel works by cancellation id just as in the other
 * hosts.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

using Jaltalia.Diagnostics;
using Jaltalia.Globalization;
using Jaltalia.Internal;
using Jaltalia.Messaging.Internal;
using Jaltalia.ServiceModel;
using Jaltalia.Serialization;
using Jaltalia.Threading;

namespace Jaltalia.Messaging
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, Namespace = "http://services.example/Messaging", MaxItemsInObjectGraph = /* KA0025 */ Int32.MaxValue)]
	[SuppressMessage("Style", "KR1012:Classes should be sealed.")]
	internal class ServletHost<TRequest> : IServletHost<TRequest>
		where /* KA0026 */ TRequest : RequestBase<TRequest>
	{
		private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(ServletHost<TRequest>));

		/// <summary>
		/// The monitor needs a typed result, so the delegate is typed ValueTask&lt;VoidResult&gt;.
		/// </summary>
		private static readonly Func<RequestExecutionInfo, ValueTask<VoidResult>> executeCore = executionInfo => new ValueTask<VoidResult>(Task.Factory.StartNew(info => ExecuteCore((RequestExecutionInfo)info), executionInfo, executionInfo.CancellationWrapper?.CancellationToken ?? CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).WithCancellation(executionInfo.CancellationWrapper?.CancellationToken ?? CancellationToken.None));

		public async Task Execute(TRequest request, RequestMetadata metadata)
		{
			using (IMethodLogger methodLogger = MethodLogger.Get(ServletMethod.Execute, logger, request, metadata))
			{
				using (IServerCancellationWrapper wrapper = ServerCancellationManager.WithCancellation(metadata?.CancellationId))
				{
					try
					{
						InitializationHelperBase<WebServiceInitializationHelper>.EnsureInitialized();
						// The VoidResult from the monitored run is discarded; only completion or
						// an exception matters.
						await ServiceMonitor.ExecuteMonitored(new RequestExecutionInfo(request, RequestCallingType.Async, RequestExecutionDirection.Inbound, ServiceRepositoryEntryType.WebService, metadata, methodLogger: methodLogger, cancellationWrapper: wrapper), executeCore).ConfigureAwait(false);
					}
					catch (FaultException<FaultDetail>)
					{
						throw;
					}
					catch (OperationCanceledException e) when (wrapper.CancellationToken != CancellationToken.None && wrapper.CancellationToken == e.CancellationToken)
					{
						methodLogger.LogError(e, "Canceled");
						// Reported as a fault that holds the metadata's cancellation id, but only
						// for this wrapper's token.
						throw ExceptionConverter.GetFaultException(new JaltaliaOperationCanceledException(e, metadata?.CancellationId), fillRemoteStackTrace: true);
					}
					catch (Exception e)
					{
						methodLogger.LogError(e);
						// Every other exception is logged and returned to the caller as a fault.
						throw ExceptionConverter.GetFaultException(e, fillRemoteStackTrace: true);
					}
				}
			}
		}

		private static VoidResult ExecuteCore(RequestExecutionInfo executionInfo)
		{
			using (new CultureSwitch(executionInfo.Metadata.LanguageId))
			{
				// The request is not passed to AdjustTokenForRequest on this path.
				var request = (TRequest)executionInfo.Request;
				/* KA0027 */
				request.Validate();

				// The servlet's Execute returns nothing, so only the request is validated.
				ServletProvider<TRequest>.Instance.GetServlet(request).Execute(request);

				// VoidResult.Value is returned when there is no logger or when LogResult gives
				// null.
				return executionInfo.MethodLogger?.LogResult(VoidResult.Value) ?? VoidResult.Value;
			}
		}

		[SuppressMessage("Usage", "CA2208:Instantiate argument exceptions correctly")]
		public void Cancel(RequestMetadata metadata)
		{
			if (metadata?.CancellationId == null)
			{
				// Thrown directly rather than as a fault, naming the metadata property.
				throw new ArgumentNullException(nameof(RequestMetadata.CancellationId));
			}

			using (IMethodLogger methodLogger = MethodLogger.Get(ServletMethod.Cancel, logger, metadata))
			{
				try
				{
					ServerCancellationManager.Cancel(metadata.CancellationId);
				}
				catch (Exception e) when (!e.IsFatal())
				{
					// Non-fatal failures are only logged.
					methodLogger.LogError(e);
				}
			}
		}
	}
}
