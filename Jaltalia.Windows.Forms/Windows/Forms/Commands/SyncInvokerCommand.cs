using Jaltalia.Diagnostics;
using Jaltalia.Runtime.InteropServices.Internal;
using Jaltalia.Windows.Forms.Threading.Tasks;

namespace Jaltalia.Windows.Forms.Commands;

/// <summary>
/// Command speziell für die Remote-Ausführung (z. B. Automatisierung)
/// </summary>
[ToolboxItem(false)]
public sealed class SyncInvokerCommand : ExplicitPermissionCommandBase, ISyncInvokerCommand, ISupportInitialize
{
	// Anzahl der parallel laufenden Remote Commands
	private static int invokeCount;

	private readonly TaskScheduler taskScheduler = TaskHelper.CreateTaskScheduler();

	/// <summary>
	/// Wird beim Remote-Aufruf (Automatisierung) des Commands ausgelöst
	/// </summary>
	[Description("Wird beim Remote-Aufruf (Automatisierung) des Commands ausgelöst")]
	public event EventHandler<RemoteExecuteEventArgs> RemoteExecute;

	/// <summary>
	/// True while at least one remote command is inside ExecuteCore on any thread.
	/// </summary>
	public static bool IsActive => invokeCount > 0;

	object ISyncInvokerCommand.Execute(params object[] parameters)
	{
		object result = null;
		// Without a view model the call runs directly on the calling thread.
		if (!this.HasViewModel)
		{
			result = this.ExecuteCore(parameters);
			return result;
		}

		var task = this.ExecuteInCreationThread(() =>
		{
			result = this.ExecuteCore(parameters);
		});

		// With ReturnsResult the caller blocks until the task ends so result is set; otherwise the
		// returned result is null.
		if (this.ReturnsResult)
		{
			try
			{
				task.Wait();
			}
			catch (AggregateException ex)
			{
				// Unwraps the AggregateException so the remote caller sees the original error.
				throw ex.WrapWithInnerException();
			}

			task.Dispose();
		}
		else
		{
			// wir brauchen für fire-and-forget einen Continuation für Exceptions
			task.ContinueWith(
				t => ExceptionMonitor.TryHandleException(t.Exception),
				CancellationToken.None,
				TaskContinuationOptions.OnlyOnFaulted,
				this.taskScheduler);
		}

		return result;
	}

	private Task ExecuteInCreationThread(Action action)
	{
		// Warten auf Initialisierung der Creation Threads
		var timeout = TimeSpan.FromSeconds(10);
		// Waits up to 10 seconds in 500 ms steps, at most 20 polls, for the invoker to resume.
		var interval = TimeSpan.FromMilliseconds(500);
		var endTime = EnvironmentHelper.Now + timeout;
		while (SyncInvokerObject.Suspended && EnvironmentHelper.Now < endTime)
		{
			// wir zeigen heir durchaus ein gültiges Anwendungsfenster für den User, sonst sieht die Schnittstelle "tot" aus.
			Application.DoEvents();

			// der Wert für das Sleep ist durch Experimente empirisch ermittelt worden in der Hoffnung
			// dass das Warten nicht zu abrupt und nicht zu langsam ist.
			System.Threading.Thread.Sleep((int)interval.TotalMilliseconds);
		}

		// Execution Context Flow für diese Methode unterdrücken - CancellationTokenSource!
		using (ExecutionContext.SuppressFlow())
		{
			// The task runs on this command's scheduler; if the wait timed out it is queued
			// anyway.
			return Task.Factory.Run(action, this.taskScheduler);
		}
	}

	private object ExecuteCore(object[] parameters)
	{
		var remoteExecute = this.RemoteExecute;
		if (remoteExecute == null)
			return null;

		// Throws on missing rights before the enabled check, so an unauthorized call fails rather
		// than returning null.
		this.CheckPermission();

		if (!this.IsEffectiveEnabled)
			return null;

		// The counter is raised only after the early returns, so the finally block always pairs
		// with this increment.
		Interlocked.Increment(ref invokeCount);

		object oldMouseCursor = DoBeforeCommand();
		try
		{
			var cancelArgs = new CancelEventArgs();
			this.OnExecuting(cancelArgs);
			if (this.CommandProvider != null)
				this.CommandProvider.OnExecuting(this, cancelArgs);

			// Any Executing handler, local or provider, can cancel; a cancel returns null to the
			// remote caller.
			if (cancelArgs.Cancel)
				return null;

			var args = new RemoteExecuteEventArgs() { Parameters = parameters };
			remoteExecute(this, args);
			if (this.CommandProvider != null)
				this.CommandProvider.OnExecuted(this, args);

			this.OnExecuted(args);

			return args.Result;
		}
		catch (Exception exception)
		{
			var args = new ErrorEventArgs(exception);
			this.OnError(args);
			if (this.CommandProvider != null)
				this.CommandProvider.OnError(this, args);
			// Handled errors return null; unhandled ones propagate to the remote caller.
			if (args.WasHandled)
				return null;
			else
				throw;
		}
		finally
		{
			DoAfterCommand(oldMouseCursor);
			Interlocked.Decrement(ref invokeCount);
		}
	}

	private IDisposable syncInvokerToken;

	private bool isInitializing;

	/// <summary>
	/// Gibt an, ob der Remote-Aufruf einen Rückgabewert liefert
	/// </summary>
	[DefaultValue(false)]
	[Description("gibt an, ob der Remote-Aufruf einen Rückgabewert liefert")]
	public bool ReturnsResult { get; set; }

	private string methodName;

	/// <summary>
	/// Name der Methode für die Automatisierung
	/// </summary>
	[Description("Name der Methode für die Automatisierung")]
	public string MethodName
	{
		get { return this.methodName; }
		set
		{
			if (this.methodName == value)
				return;

			// While initializing, registration is deferred to EndInit; the previous registration
			// is released before the new name registers.
			if (!this.isInitializing && EnvironmentHelper.IsRuntimeMode && Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				this.syncInvokerToken?.Dispose();
				this.syncInvokerToken = SyncInvokerObject.RegisterCommand(value, this);
			}

			this.methodName = value;
		}
	}

	void ISupportInitialize.BeginInit()
	{
		this.isInitializing = true;
	}

	void ISupportInitialize.EndInit()
	{
		this.isInitializing = false;
		if (EnvironmentHelper.IsRuntimeMode && Environment.OSVersion.Platform == PlatformID.Win32NT) // the running object table is Windows only
		{
			// Registers with the final method name once designer initialization is done, at
			// runtime only.
			this.syncInvokerToken = SyncInvokerObject.RegisterCommand(this.methodName, this);
		}
	}

	protected override sealed void Dispose(bool disposing)
	{
		base.Dispose(disposing);

		// Releasing the token removes the method registration so a disposed command is no longer
		// called.
		if (disposing)
		{
			this.syncInvokerToken?.Dispose();
			this.syncInvokerToken = null;
		}
	}
}
