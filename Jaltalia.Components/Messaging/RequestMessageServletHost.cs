/*
 * Serves request types that carry their own Metadata, so the caller sends one object. Execute ties
 * a logger and a cancellation wrapper to that metadata and passes the work to ServiceMonitor,
 * which runs ExecuteCore through executeCore on a pool thread. On that thread the request's token
 * is adjusted, the request validated, run by its servlet, and the reply validated. Errors inside
 * the try block come back as faults, and cancellation with the wrapper's own token is reported
 * with the cancellation id.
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
	/// <summary>
	/// With one shared instance and concurrent calls, no request data may be kept in fields.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, Namespace = "http://services.example/Messaging", MaxItemsInObjectGraph = /* KA0025 */ Int32.MaxValue)]
	internal sealed class RequestMessageServletHost<TRequest, TReply> : IRequestMessageServletHost<TRequest, TReply>
		where /* KA0026 */ TRequest : RequestMessageBase<TRequest, TReply>
	{
		private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(RequestMessageServletHost<TRequest, TReply>));
		
		/// <summary>
		/// The task is given the wrapper token at start, so a token that is already canceled stops
		/// ExecuteCore from running at all.
		/// </summary>
		private static readonly Func<RequestExecutionInfo, ValueTask<TReply>> executeCore = executionInfo => new ValueTask<TReply>(Task.Factory.StartNew(info => ExecuteCore((RequestExecutionInfo)info), executionInfo, executionInfo.CancellationWrapper?.CancellationToken ?? CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).WithCancellation(executionInfo.CancellationWrapper?.CancellationToken ?? CancellationToken.None));

		public async Task<TReply> Execute(TRequest request)
		{
			if (request == null)
			{
				// Checked before the logger and wrapper are created; the null-conditional reads
				// after it can then only meet a null Metadata.
				throw ExceptionConverter.GetFaultException(new ArgumentNullException(nameof(request)), fillRemoteStackTrace: true);
			}

			using (IMethodLogger methodLogger = MethodLogger.Get(ServletMethod.Execute, logger, request, request?.Metadata))
			{
				using (IServerCancellationWrapper wrapper = ServerCancellationManager.WithCancellation(request?.Metadata?.CancellationId))
				{
					try
					{
						// Initialization must finish before the monitored run reaches ExecuteCore.
						InitializationHelperBase<WebServiceInitializationHelper>.EnsureInitialized();
						return await ServiceMonitor.ExecuteMonitored(new RequestExecutionInfo(request, RequestCallingType.Async, RequestExecutionDirection.Inbound, ServiceRepositoryEntryType.WebService, request.Metadata, methodLogger: methodLogger, cancellationWrapper: wrapper), executeCore).ConfigureAwait(false);
					}
					catch (FaultException<FaultDetail>)
					{
						throw;
					}
					catch (OperationCanceledException e) when (wrapper.CancellationToken != CancellationToken.None && wrapper.CancellationToken == e.CancellationToken)
					{
						methodLogger.LogError(e, "Canceled");
						// The cancellation id from the request's metadata goes into the fault
						// together with the original exception.
						throw ExceptionConverter.GetFaultException(new JaltaliaOperationCanceledException(e, request?.Metadata?.CancellationId), fillRemoteStackTrace: true);
					}
					catch (Exception e)
					{
						methodLogger.LogError(e);
						throw ExceptionConverter.GetFaultException(e, fillRemoteStackTrace: true);
					}
				}
			}
		}

		private static TReply ExecuteCore(RequestExecutionInfo executionInfo)
		{
			// The language id sets the culture for validation, the servlet and the reply check,
			// until the switch is disposed.
			using (new CultureSwitch(executionInfo.Metadata.LanguageId))
			{
				var request = (TRequest)executionInfo.Request;
				if (executionInfo.CancellationWrapper != null)
				{
					// Done on the worker thread, and the adjusted request replaces the original
					// for all later steps; it is skipped when no wrapper was supplied.
					request = executionInfo.CancellationWrapper.AdjustTokenForRequest(request);
				}

				/* KA0027 */
				request.Validate();

				// Validation comes first, so the servlet sees only a request that passed Validate.
				TReply reply = ServletProvider<TRequest, TReply>.Instance.GetServlet(request).Execute(request);
				/* KA0027 */
				reply.Validate();

				// LogResult's return value, not the raw reply, goes back when a logger is
				// attached.
				return executionInfo.MethodLogger is { } methodLogger ? methodLogger.LogResult(reply) : reply;
			}
		}

		[SuppressMessage("Usage", "CA2208:Instantiate argument exceptions correctly")]
		public void Cancel(RequestMetadata metadata)
		{
			if (metadata?.CancellationId == null)
			{
				// The name given is the metadata property, not a parameter, which is why CA2208 is
				// suppressed; this error is thrown as is, not as a fault.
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
					// Any non-fatal failure to cancel is only logged, so Cancel returns normally;
					// fatal exceptions still propagate.
					methodLogger.LogError(e);
				}
			}
		}
	}
}
