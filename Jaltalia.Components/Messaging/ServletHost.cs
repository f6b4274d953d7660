/*
 * Serves requests whose metadata comes as a separate argument, returning the servlet's typed
 * reply. Execute opens a logger and a cancellation wrapper for the metadata's cancellation id,
 * then ServiceMonitor runs ExecuteCore on a pool thread through the static executeCore delegate.
 * ExecuteCore adjusts the request's token, validates it, runs the servlet, and validates the
 * reply. SimpleServletHost derives from this class to offer a call that takes no metadata.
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
	/// Left unsealed because SimpleServletHost&lt;TRequest, TReply&gt; derives from it; the KR1012
	/// warning is suppressed for that.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, Namespace = "http://services.example/Messaging", MaxItemsInObjectGraph = /* KA0025 */ Int32.MaxValue)]
	[SuppressMessage("Style", "KR1012:Classes should be sealed.")]
	internal class ServletHost<TRequest, TReply> : IServletHost<TRequest, TReply>
		where /* KA0026 */ TRequest : RequestBase<TRequest, TReply>
	{
		private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(ServletHost<TRequest, TReply>));

		/// <summary>
		/// When the wrapper is missing, CancellationToken.None is used, so the task can neither be
		/// kept from starting nor stopped by a token.
		/// </summary>
		private static readonly Func<RequestExecutionInfo, ValueTask<TReply>> executeCore = executionInfo => new ValueTask<TReply>(Task.Factory.StartNew(info => ExecuteCore((RequestExecutionInfo)info), executionInfo, executionInfo.CancellationWrapper?.CancellationToken ?? CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).WithCancellation(executionInfo.CancellationWrapper?.CancellationToken ?? CancellationToken.None));

		public async Task<TReply> Execute(TRequest request, RequestMetadata metadata)
		{
			// There is no null check here; request and metadata reach the logger as given.
			using (IMethodLogger methodLogger = MethodLogger.Get(ServletMethod.Execute, logger, request, metadata))
			{
				// A null metadata gives a null cancellation id through the null-conditional chain.
				using (IServerCancellationWrapper wrapper = ServerCancellationManager.WithCancellation(metadata?.CancellationId))
				{
					try
					{
						InitializationHelperBase<WebServiceInitializationHelper>.EnsureInitialized();
						// The reply from the monitored run is returned as is; any exception it
						// raises goes to the catch blocks below.
						return await ServiceMonitor.ExecuteMonitored(new RequestExecutionInfo(request, RequestCallingType.Async, RequestExecutionDirection.Inbound, ServiceRepositoryEntryType.WebService, metadata, methodLogger: methodLogger, cancellationWrapper: wrapper), executeCore).ConfigureAwait(false);
					}
					catch (FaultException<FaultDetail>)
					{
						throw;
					}
					catch (OperationCanceledException e) when (wrapper.CancellationToken != CancellationToken.None && wrapper.CancellationToken == e.CancellationToken)
					{
						methodLogger.LogError(e, "Canceled");
						// The id comes from the separate metadata argument.
						throw ExceptionConverter.GetFaultException(new JaltaliaOperationCanceledException(e, metadata?.CancellationId), fillRemoteStackTrace: true);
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
			using (new CultureSwitch(executionInfo.Metadata.LanguageId))
			{
				var request = (TRequest)executionInfo.Request;
				if (executionInfo.CancellationWrapper != null)
				{
					// The adjusted request replaces the original before it is validated and given
					// to the servlet.
					request = executionInfo.CancellationWrapper.AdjustTokenForRequest(request);
				}

				/* KA0027 */
				request.Validate();

				// Reply validation comes before logging, so an invalid reply is never passed to
				// LogResult.
				TReply reply = ServletProvider<TRequest, TReply>.Instance.GetServlet(request).Execute(request);
				/* KA0027 */
				reply.Validate();

				return executionInfo.MethodLogger is { } methodLogger ? methodLogger.LogResult(reply) : reply;
			}
		}

		[SuppressMessage("Usage", "CA2208:Instantiate argument exceptions correctly")]
		public void Cancel(RequestMetadata metadata)
		{
			if (metadata?.CancellationId == null)
			{
				// Both a null metadata and a null id end here.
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
					// Non-fatal errors are logged and swallowed, fatal ones propagate.
					methodLogger.LogError(e);
				}
			}
		}
	}
}
