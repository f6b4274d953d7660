/*
 * Wraps one connected server instance lent out by an application pool and tracks whether it is in
 * use. Activate marks it busy under a cancellation id. Release records how long it was busy, marks
 * it idle and frees its pool slot, or discards it if the server reports it cannot be pooled. An
 * idle entry counts as expired once its expiration timer, started at release and set to one
 * minute, has elapsed, and at that point the pool's Clean can drop it.
 */
using System;
using System.Diagnostics;
using System.Threading;

using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;

namespace Jaltalia.Data.Server
{
	public sealed class DbServerEntry : IDisposable
	{
		private static readonly TimeSpan maxInactiveTime = TimeSpan.FromMinutes(1);

		/// <summary>
		/// Created on first use because its name comes from ToString, which includes the server.
		/// </summary>
		private JaltaliaLog Logger => LazyInitializer.EnsureInitialized(ref this.logger, () => new JaltaliaLog(this.ToString()));

		private JaltaliaLog logger;

		private readonly IntervalTimer expirationTimer = new IntervalTimer(maxInactiveTime, true);
		private readonly Stopwatch activeStopwatch = Stopwatch.StartNew();
		private readonly object isActiveLocker = new object();

		private readonly JaltaliaPerformanceCounter durationCounter;
		private readonly JaltaliaPerformanceCounter durationCounterBase;
		private DbServerApplicationPool pool;

		internal string CancellationId { get; private set; }

		public IJaltaliaDbServer Server { get; private set; }

		public bool IsExpired => !this.IsActive && this.expirationTimer.IsElapsed;
		public bool IsActive { get; private set; }

		public DbServerEntry(DbServerApplicationPool pool, DatabaseConfigurationElement dbConfig, ApplicationConfigurationElement appConfig, JaltaliaPerformanceCounter durationCounter, JaltaliaPerformanceCounter durationCounterBase, string cancellationId)
		{
			if (dbConfig == null) throw new ArgumentNullException(nameof(dbConfig));

			this.pool = pool;
			this.durationCounter = durationCounter;
			this.durationCounterBase = durationCounterBase;

			// The configured server type is instantiated and connected before the entry marks
			// itself active.
			this.Server = (IJaltaliaDbServer)Activator.CreateInstance(dbConfig.ServerObjectType);
			this.Server.Connect(dbConfig, appConfig);

			this.Activate(cancellationId);
		}

		internal void Activate(string cancellationId)
		{
			this.activeStopwatch.Restart();
			lock(this.isActiveLocker)
			{
				this.IsActive = true;
				this.CancellationId = cancellationId;
			}
		}

		internal void Release()
		{
			this.CancellationId = null;

			// When the server cannot be pooled, the entry stays marked active so no caller reuses
			// it before it is disposed below.
			var isServerOk = this.IsServerOk();
			if (isServerOk)
			{
				this.activeStopwatch.Stop();
				// Adds the busy time in stopwatch ticks and counts one use in the base counter.
				this.durationCounter?.IncrementBy(this.activeStopwatch.ElapsedTicks);
				this.durationCounterBase?.Increment();

				lock(this.isActiveLocker)
				{
					this.IsActive = false;
				}

				this.expirationTimer.Start();
			}

			// The slot is freed before any disposal, so a failing Dispose cannot keep it taken.
			this.pool?.ReleaseServer();

			if (!isServerOk)
			{
				this.Dispose();
			}
		}

		private bool IsServerOk()
		{
			try
			{
				return this.Server.CanBePooled;
			}
			catch (Exception exception)
			{
				this.Logger.Error("Fehler bei " + nameof(this.Server) + "." + nameof(IJaltaliaDbServer.CanBePooled), exception);
				return false;
			}
		}

		/// <summary>
		/// The check and the cancel run under the same lock as Activate, so a cancel only reaches
		/// the call that holds this id.
		/// </summary>
		internal bool TryCancel(string cancellationId)
		{
			lock(this.isActiveLocker)
			{
				if (!this.IsActive || this.CancellationId != cancellationId) return false;

				this.Server.Cancel();
				return true;
			}
		}

		public override string ToString() => $"{nameof(DbServerEntry)} {{{this.Server}}})";

		public void Dispose()
		{
			this.CancellationId = null;

			if (this.Server != null)
			{
				try
				{
					this.Server.Dispose();
				}
				catch (Exception exception)
				{
					this.Logger.Error("Fehler bei " + nameof(this.Server) + "." + nameof(IDisposable.Dispose) + "()", exception);
					throw;
				}

				this.Server = null;
			}

			if (this.pool != null)
			{
				try
				{
					this.pool.RemoveEntry(this);
				}
				catch (Exception exception)
				{
					this.Logger.Error("Fehler bei Pool.RemoveEntry(this)", exception);
					throw;
				}

				this.pool = null;
			}
		}
	}
}
