/*
 * Central hub that runs requests through an interceptor and optionally records them. Initialize
 * installs a provider and an interceptor and turns on request tracking; Cleanup restores the
 * ignoring defaults. Each execution is dispatched by CallingType to a sync or async path. That
 * path pushes the execution info onto the current stack, calls the interceptor and pops the info
 * afterwards. In the monitored variant, a MonitoringRecord is created when the provider deems the
 * request relevant, finished with the reply or the exception, and queued. The queue is created
 * lazily and hands batches to the current provider's Persist.
 */
using Jaltalia.Messaging.Internal;
using System.Collections.Generic;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Diagnostics;
using Jaltalia.Internal;
using System.Diagnostics.CodeAnalysis;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Jaltalia.ServiceModel;
using Jaltalia.Serialization.Internal;
using Jaltalia.Serialization;
using JetBrains.Annotations;

namespace Jaltalia.Messaging
{
	/// <summary>
	/// This class offers a central monitoring facility for method calls for
	/// any type. The goal is to persist this data to a server for later
	/// analysis.
	/// </summary>
	public static class ServiceMonitor
	{
		private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(ServiceMonitor));
		/// <summary>
		/// Remains null until the first record is enqueued, and is set back to null by Cleanup.
		/// </summary>
		private static BulkProducerConsumerQueue<MonitoringRecord>? recordsQueue;
		/// <summary>
		/// Read only when the queue is created, so a later Initialize changes the interval only
		/// after Cleanup has dropped the existing queue.
		/// </summary>
		private static TimeSpan bulkInterval = TimeSpan.FromSeconds(10d);
		private static IServiceMonitoringProvider provider =
				new IgnoringServiceMonitoringProvider();
		private static IServiceInterceptor interceptor = new IgnoringServiceInterceptor();
		private static bool isRequestTrackingEnabled;

		public static bool WasInitialized
		{
			get
			{
				// True once either dependency has been replaced by an instance of another type.
				return !(provider is IgnoringServiceMonitoringProvider) ||
						!(interceptor is IgnoringServiceInterceptor);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static bool IsRequestTrackingEnabled
		{
			get => isRequestTrackingEnabled;
			set
			{
				// Only an actual change clears the stack, because the flag also switches
				// ExecutionStack between the real stack and the sink.
				if (value == isRequestTrackingEnabled)
					return;

				isRequestTrackingEnabled = value;
				RequestExecutionStack.Clear();
			}
		}

		public static void Initialize(IServiceMonitoringProvider provider,
				TimeSpan bulkInterval)
		{
			// This overload resets the interceptor to the ignoring default.
			Initialize(provider, bulkInterval, new IgnoringServiceInterceptor());
		}

		public static void Initialize(IServiceInterceptor interceptor)
		{
			// This overload keeps the current bulkInterval and installs the ignoring provider.
			Initialize(new IgnoringServiceMonitoringProvider(), bulkInterval, interceptor);
		}

		public static void Initialize(IServiceMonitoringProvider provider,
				TimeSpan bulkInterval, IServiceInterceptor interceptor)
		{
			ServiceMonitor.provider = provider ??
					throw new ArgumentNullException(nameof(provider));

			ServiceMonitor.bulkInterval = bulkInterval;

			// A null interceptor throws after provider and bulkInterval have already been stored.
			ServiceMonitor.interceptor = interceptor ??
					throw new ArgumentNullException(nameof(interceptor));

			IsRequestTrackingEnabled = true;

			typeof(Unsafe).GetHashCode();
		}

		public static void Cleanup()
		{
			provider = new IgnoringServiceMonitoringProvider();
			interceptor = new IgnoringServiceInterceptor();
			IsRequestTrackingEnabled = false;
			// Interlocked.Exchange detaches the queue atomically, so only one caller disposes it;
			// the next enqueue creates a fresh one.
			Interlocked.Exchange(ref recordsQueue, null)?.Dispose();
		}

		public static void Flush()
		{
			// Does nothing if no record was ever queued.
			recordsQueue?.Flush();
		}

		/// <summary>
		/// If threads race here, LazyInitializer may run the factory more than once but publishes a
		/// single instance.
		/// </summary>
		private static BulkProducerConsumerQueue<MonitoringRecord> RecordsQueue =>
				LazyInitializer.EnsureInitialized(ref recordsQueue, () => new
						BulkProducerConsumerQueue<MonitoringRecord>(PersistRecords,
								bulkInterval, int.MaxValue, int.MaxValue));

		private static void PersistRecords(IEnumerable<MonitoringRecord> records)
		{
			// Reads the provider at persist time, so queued records go to whichever provider is
			// current.
			provider.Persist(records);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static RequestExecutionInfo FirstExecutionInfo => ExecutionStack.First;

		/// <summary>
		/// Returns the current execution info, i. e. the one at the top of the stack
		/// or <see cref="RequestExecutionInfo.Empty"/> if the stack is empty.
		/// </summary>
		internal static RequestExecutionInfo CurrentExecutionInfo => ExecutionStack.Current;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static RequestExecutionInfo LastExecutionInfo => ExecutionStack.Last;

		internal static ValueTask<TReply> ExecuteMonitored<TReply>(
				RequestExecutionInfo executionInfo,
				Func<RequestExecutionInfo, ValueTask<TReply>> execute)
		{
			// Only RequestCallingType.Sync takes the blocking path; every other calling type goes
			// asynchronous.
			return executionInfo.CallingType == RequestCallingType.Sync ?
					ExecuteMonitoredSync(executionInfo, execute) :
					ExecuteMonitoredAsync(executionInfo, execute);
		}

		internal static ValueTask<TReply> ExecuteIntercepted<TReply>(
				RequestExecutionInfo executionInfo,
				Func<RequestExecutionInfo, ValueTask<TReply>> execute)
		{
			return executionInfo.CallingType == RequestCallingType.Sync ?
					ExecuteInterceptedSync(executionInfo, execute) :
					ExecuteInterceptedAsync(executionInfo, execute);
		}

		private static ValueTask<TReply> ExecuteInterceptedSync<TReply>(
				RequestExecutionInfo executionInfo,
				Func<RequestExecutionInfo, ValueTask<TReply>> execute)
		{
			ExecutionStack.Push(executionInfo);

			try
			{
				// interceptor.Execute blocks until the reply exists, so the info is popped only
				// after the work is done, and the returned ValueTask is already complete.
				return new ValueTask<TReply>(interceptor.Execute(executionInfo, execute));
			}
			finally
			{
				ExecutionStack.Pop();
			}
		}

		private static async ValueTask<TReply> ExecuteInterceptedAsync<TReply>(
				RequestExecutionInfo executionInfo,
				Func<RequestExecutionInfo, ValueTask<TReply>> execute)
		{
			ExecutionStack.Push(executionInfo);

			try
			{
				// The pop in finally runs only after the awaited call ends, so the info stays on
				// the stack for the whole asynchronous operation.
				return await interceptor.ExecuteAsync(
						executionInfo, execute).ConfigureAwait(false);
			}
			finally
			{
				ExecutionStack.Pop();
			}
		}

		private static ValueTask<TReply> ExecuteMonitoredSync<TReply>(
				RequestExecutionInfo executionInfo,
				Func<RequestExecutionInfo, ValueTask<TReply>> execute)
		{
			ExecutionStack.Push(executionInfo);

			try
			{
				return new ValueTask<TReply>(ExecuteCore(executionInfo, execute));
			}
			finally
			{
				ExecutionStack.Pop();
			}
		}

		private static async ValueTask<TReply> ExecuteMonitoredAsync<TReply>(
				RequestExecutionInfo executionInfo,
				Func<RequestExecutionInfo, ValueTask<TReply>> execute)
		{
			ExecutionStack.Push(executionInfo);

			try
			{
				return await ExecuteCoreAsync(
						executionInfo, execute).ConfigureAwait(false);
			}
			finally
			{
				ExecutionStack.Pop();
			}
		}

		private static TReply ExecuteCore<TReply>(RequestExecutionInfo executionInfo,
				Func<RequestExecutionInfo, ValueTask<TReply>> execute)
		{
			MonitoringRecord? record = null;

			// When the provider says the request is not relevant, record stays null and nothing is
			// queued.
			if (provider.IsRelevant(executionInfo))
			{
				record = new MonitoringRecord(executionInfo);
			}

			try
			{
				TReply reply = interceptor.Execute(executionInfo, execute);

				if (record != null)
				{
					// The record closes with the reply and a null exception; on failure it closes
					// with a null reply and the exception.
					record.Finish(reply, null);
					RecordsQueue.Enqueue(record);
				}

				return reply;
			}
			catch (Exception exception)
			{
				if (record != null)
				{
					record.Finish(null, exception);
					RecordsQueue.Enqueue(record);
				}

				logger.Error("ExecuteCore", exception);

				// throw; keeps the original stack trace after the failure has been recorded and
				// logged.
				throw;
			}
		}

		private static async ValueTask<TReply> ExecuteCoreAsync<TReply>(
				RequestExecutionInfo executionInfo,
				Func<RequestExecutionInfo, ValueTask<TReply>> execute)
		{
			MonitoringRecord? record = null;

			if (provider.IsRelevant(executionInfo))
			{
				record = new MonitoringRecord(executionInfo);
			}

			try
			{
				TReply reply = await interceptor.ExecuteAsync(
						executionInfo, execute).ConfigureAwait(false);

				if (record != null)
				{
					record.Finish(reply, null);
					RecordsQueue.Enqueue(record);
				}

				return reply;
			}
			catch (Exception exception)
			{
				if (record != null)
				{
					record.Finish(null, exception);
					RecordsQueue.Enqueue(record);
				}

				logger.Error("ExecuteCore", exception);

				throw;
			}
		}

		private static IRequestExecutionStack ExecutionStack
		{
			get
			{
				// Evaluated on every access, so Push and Pop each go to whichever stack the flag
				// selects at that moment.
				return IsRequestTrackingEnabled ?
						RequestExecutionStack.Instance : RequestExecutionSink.Instance;
			}
		}
	}
}
