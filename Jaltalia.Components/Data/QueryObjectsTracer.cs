using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Globalization;
using Jaltalia.Internal;
using Jaltalia.Messaging;
using Jaltalia.Messaging.Internal;

namespace Jaltalia.Data
{
	/// <summary>
	///	Together with <see cref="QueryObjectsTraceEventArgs"/> encapsulates query object tracing responsilbilities.
	/// </summary>
	public sealed class QueryObjectsTracer
	{
		/// <summary>
		/// Each instance counts consecutive calls against one table within one tracking id. Once
		/// the count reaches countThreshold, the run is reported through the log and the event.
		/// </summary>
		private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(QueryObjectsTracer));

		/// <summary>
		/// Gets or sets a value indicating whether log messages are written or not.
		/// Is used internally for suppressing log messages based on some behavior or when callign from EDMI.
		/// </summary>
		/// <value>
		///   <c>true</c> if log output is enabled; otherwise, <c>false</c>.
		/// </value>
		public static bool WriteToLog
		{
			get;
			set;
		} = true;


		/// <summary>
		/// ThreadStatic gives each thread its own value, and the initializer only runs on the first
		/// thread. On other threads the value starts as the default, false.
		/// </summary>
		[ThreadStatic
		]private static bool suppressLog =
			false;
		/// <summary>
		/// Gets or sets a value indicating whether tracing is suppressed for the current thread.
		/// Is used internally for suppressing log messages based on some behavior or when callign from EDMI.
		/// </summary>
		/// <value>
		///   <c>true</c> if tracing is suppressed; otherwise, <c>false</c>.
		/// </value>
		public static bool SuppressLog
		{
			get
			{
				return suppressLog;

			}
			set
			{
				suppressLog = value;

			}
		}

		/// <summary>
		/// Occurs when event reaches the count threshold.
		/// </summary>
		public static event EventHandler<QueryObjectsTraceEventArgs> OnQueryObjectsTrace;

		/// <summary>
		/// Informs the number of call when the count threshold is reached.
		/// </summary>
		private const int countThreshold = 10;

		/// <summary>
		/// Represents a delegate that returns an application specific call context information.
		/// </summary>
		public static Func<string> GetCallContext { get; set; }

		private Guid trackingId;
		private TableIdentifier tableIdentifier;
		private int callCount;
		private TimeSpan callDuration;
		private string callStack;
		private string callContext;
		private string firstKey;

		private DateTime lastCall;
		private readonly System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

		internal QueryObjectsTracer()
		{
			// Runs Cleanup once a minute, so that a run which reached the threshold and then went
			// idle is still reported.
			PoolBoy.Subscribe(Cleanup, TimeSpan.FromMinutes(1));
		}

		private void Cleanup()
		{
			if (callCount >= countThreshold)
			{
				// The run is reported only if there has been no call for more than one minute; a
				// run still receiving calls is left to BeginTrace.
				if (lastCall < EnvironmentHelper.Now.AddMinutes(-1))
				{
					Log();
					Reset();
				}
			}
		}

		internal void BeginTrace(ICollection<QueryObjectsParameter> parameters)
		{
			// happens on non-database clients eg edmi part of Edict.
			if (SuppressLog)
			{
				return;
			}

			var first = parameters?.FirstOrDefault();
			// Calls without parameters, or with MetadataOption.ExcludeMetadata, are not counted and do not
			// end the current run.
			if (first == null || first.MetadataOption == MetadataOption.ExcludeMetadata)
			{
				return;
			}
			var newTableId = first.TableIdentifier;

			var newTrackingId = ServiceMonitor.CurrentExecutionInfo.Metadata.TrackingId;

			// A change of table or tracking id ends the current run. It is reported only if it
			// reached the threshold, and it is reset in either case.
			if (newTableId != tableIdentifier || newTrackingId != trackingId)
			{
				if (callCount >= countThreshold)
				{
					Log();
				}
				Reset();
				tableIdentifier = newTableId;
				trackingId = newTrackingId;
				// The key is taken from the first call of the new run only.
				firstKey = first.Parameters.Values.ToString('|');
			}
			lastCall = EnvironmentHelper.Now;
			stopwatch.Restart();
			// The stack and the context are captured once, on the exact call that reaches the
			// threshold. Later calls do not overwrite them.
			if (++callCount == countThreshold)
			{
				// The invariant culture keeps the stack text the same whatever culture the thread
				// uses.
				using (new CultureSwitch(System.Globalization.CultureInfo.InvariantCulture, System.Globalization.CultureInfo.InvariantCulture))
				{
					// Skips the two innermost frames so the trace starts further up the call
					// chain.
					callStack = new System.Diagnostics.StackTrace(2).ToString();
				}
				callContext = GetCallContext?.Invoke();
			}
		}

		internal void EndTrace()
		{
			stopwatch.Stop();
			// The stopwatch is restarted for each counted call and reset here, so each addition is
			// the time of one call, and a call that was not counted adds nothing.
			callDuration = callDuration + stopwatch.Elapsed;
			stopwatch.Reset();
		}

		private void Log()
		{
			// After Reset the table is null, so a second report of the same run is skipped.
			if (tableIdentifier is null)
			{
				return;
			}
			try
			{
				if (WriteToLog)
				{
					logger.WarnFormat(ComponentErrors.QueryObjectsTrace, tableIdentifier, callCount, callDuration, firstKey, callStack);
				}
				OnQueryObjectsTrace?.Invoke(this, new QueryObjectsTraceEventArgs
				{
					TableIdentifier = tableIdentifier,
					Count = callCount,
					Duration = callDuration,
					FirstKey = firstKey,
					CallStack = callStack,
					CallContext = callContext
				});
			}
			catch (Exception exc) when (!exc.IsFatal())
			{
				logger.Error(string.Empty, exc);
			}
		}

		private void Reset()
		{
			// firstKey and the stopwatch are not cleared here; BeginTrace replaces the key when the
			// next run starts and restarts the stopwatch on each counted call.
			tableIdentifier = null;
			callCount = 0;
			callDuration = TimeSpan.Zero;
			callStack = null;
			callContext = null;
		}
	}
}
