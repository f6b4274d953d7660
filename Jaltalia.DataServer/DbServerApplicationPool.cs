/*
 * Keeps a bounded pool of connected database server entries for one application, or application
 * group, on one database. A semaphore sized from the application's configuration caps how many
 * entries are lent at once. Callers take a slot in GetServer, then reuse an inactive entry or
 * create a new one, and the slot comes back through ReleaseServer when the entry is released. The
 * entry list has its own lock because Clean, RemoveEntry and lookups run alongside lending.
 * Performance counters track pool size, call rate and usage duration.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using System.Threading;

using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server.Diagnostics;
using Jaltalia.Diagnostics;

namespace Jaltalia.Data.Server
{
	public sealed class DbServerApplicationPool : IDisposable
	{
		/// <summary>
		/// Non-serialized callers give up after this wait and get a QuotaExceededException.
		/// </summary>
		private static readonly TimeSpan maxWaitTimeWhenPoolSizeExceeded = TimeSpan.FromSeconds(5);

		private readonly JaltaliaLog logger;
		private readonly SemaphoreSlim serversSemaphore;

		private readonly List<DbServerEntry> servers;
		private readonly object serversLock = new object();

		private readonly DatabaseConfigurationElement dbConfig;
		private readonly ApplicationConfigurationElement appConfig;

		internal int Size => this.servers.Count;

		private readonly JaltaliaPerformanceCounter sizeCounter;
		private readonly JaltaliaPerformanceCounter callsPerSecondCounter;
		private readonly JaltaliaPerformanceCounter durationCounter;
		private readonly JaltaliaPerformanceCounter durationCounterBase;

		public DbServerApplicationPool(DatabaseConfigurationElement dbConfig, string poolName)
		{
			if (dbConfig == null) throw new ArgumentNullException(nameof(dbConfig));

			this.logger = new JaltaliaLog($"{nameof(DbServerApplicationPool)} ({dbConfig.Name} - {poolName})");
			this.logger.Debug("creating Pool");

			this.dbConfig = dbConfig;
			// The pool name must match a configured application; otherwise construction fails with
			// a configuration error.
			this.appConfig = dbConfig.Applications.FirstOrDefault(app => app.Name == poolName) ?? throw new ConfigurationErrorsException(ServerErrors.DatabaseNotConfiguredForApplication.FormatWith(dbConfig.Name, poolName));

			var poolPerformanceSource = dbConfig.Name + " - " + poolName;
			this.sizeCounter = JaltaliaPerformanceCounter.Get(PoolPerformance.PoolSize, poolPerformanceSource);
			this.callsPerSecondCounter = JaltaliaPerformanceCounter.Get(PoolPerformance.CallsPerSecond, poolPerformanceSource);
			this.durationCounter = JaltaliaPerformanceCounter.Get(PoolPerformance.Duration, poolPerformanceSource);
			this.durationCounterBase = JaltaliaPerformanceCounter.Get(PoolPerformance.DurationBase, poolPerformanceSource);

			// A serialized application gets a single slot, so its calls run strictly one after
			// another; otherwise, with MaxPoolSize 10, up to ten entries can be lent at once.
			var maxPoolSize = this.appConfig.IsSerialized ? 1 : this.appConfig.MaxPoolSize;
			this.servers = new List<DbServerEntry>(maxPoolSize);
			this.serversSemaphore = new SemaphoreSlim(maxPoolSize, maxPoolSize);
		}

		/// <summary>
		/// Matches only an entry that is active and was activated with the given cancellation id,
		/// so the call currently using it can be located.
		/// </summary>
		internal bool TryGetActiveServer(string cancellationId, [NotNullWhen(true)] out DbServerEntry? entry)
		{
			entry = null;

			lock(this.serversLock)
			{
				for(var i = 0; i < this.servers.Count; i++)
				{
					entry = this.servers[i];

					if (!entry.IsActive || entry.CancellationId != cancellationId)
					{
						entry = null;
						continue;
					}

					this.logger.DebugFormat("Active entry found: {0} (Active: {1}, CancellationId: {2})", entry, entry.IsActive, entry.CancellationId);
					return true;
				}
			}

			return false;
		}

		public DbServerWrapper GetServer(bool beginTransaction, string cancellationId)
		{
			return this.appConfig.IsSerialized
				? this.GetSerializedServer(beginTransaction, cancellationId)
				: this.GetServerCore(beginTransaction, cancellationId);
		}

		/// <summary>
		/// Called from an entry's Release; frees the semaphore slot that GetServer took.
		/// </summary>
		internal void ReleaseServer()
		{
			this.serversSemaphore.Release();
		}

		private DbServerWrapper GetSerializedServer(bool beginTransaction, string cancellationId)
		{
			this.callsPerSecondCounter.Increment();

			// Waits without a timeout; with a single slot this queues serialized callers behind
			// each other.
			this.serversSemaphore.Wait();
			try
			{
				DbServerEntry? entry = null;
				// The list is read under the lock since Clean may run at the same time; the
				// semaphore limits this path to one caller at a time.
				lock(this.serversLock)
				{
					if (this.servers.Count > 0)
					{
						// Only the holder of the single slot reaches this point, so the first
						// entry is reactivated without checking IsActive.
						entry = this.servers[0];
						entry.Activate(cancellationId);
					}
				}

				if (entry == null)
				{
					entry = this.CreateEntry(cancellationId);
				}

				return new DbServerWrapper(entry, beginTransaction);
			}
			catch
			{
				try
				{
					this.serversSemaphore.Release();
				}
				catch (Exception exception) when (!exception.IsFatal())
				{
					logger.Error(nameof(GetSerializedServer) + " - " + nameof(this.serversSemaphore) + "." + nameof(SemaphoreSlim.Release) + "()");
				}

				throw;
			}
		}

		private DbServerWrapper GetServerCore(bool beginTransaction, string cancellationId)
		{
			var acquired = this.serversSemaphore.Wait(maxWaitTimeWhenPoolSizeExceeded);

			if (!acquired)
			{
				throw new QuotaExceededException(ServerErrors.MaximumConnectionPoolSizeExceeded.FormatWith(this.dbConfig.Name, this.appConfig.Name, this.appConfig.MaxPoolSize));
			}

			try
			{
				// Reuse an inactive entry if one exists, otherwise connect a new one.
				if (!this.TryGetServer(cancellationId, out var entry))
				{
					entry = this.CreateEntry(cancellationId);
				}

				this.callsPerSecondCounter.Increment();
				return new DbServerWrapper(entry, beginTransaction);
			}
			catch
			{
				this.serversSemaphore.Release();
				throw;
			}
		}

		/// <summary>
		/// Scans under the lock and activates the first inactive entry while still holding it, so
		/// two callers cannot claim the same entry.
		/// </summary>
		private bool TryGetServer(string cancellationId, [NotNullWhen(true)] out DbServerEntry? entry)
		{
			entry = null;

			lock(this.serversLock)
			{
				for(var i = 0; i < this.servers.Count; i++)
				{
					entry = this.servers[i];

					if (entry.IsActive)
					{
						entry = null;
						continue;
					}

					this.logger.DebugFormat("Entry reused: {0} (active: {1})", entry, entry.IsActive);

					entry.Activate(cancellationId);
					return true;
				}
			}

			return false;
		}

		private DbServerEntry CreateEntry(string cancellationId)
		{
			// The entry connects and activates itself in its constructor, outside the list lock,
			// and is added to the list only once connected.
			var entry = new DbServerEntry(this, this.dbConfig, this.appConfig, this.durationCounter, this.durationCounterBase, cancellationId);
			this.logger.DebugFormat("Entry created: {0} ({1})", entry, entry.IsActive);

			lock(this.serversLock)
			{
				this.servers.Add(entry);
			}

			this.sizeCounter.Increment();

			return entry;
		}

		/// <summary>
		/// Removes at most one expired entry per call, scanning from the end, and returns it for
		/// the caller to dispose. Returns null when none has expired or when the lock is busy,
		/// because TryEnter with a zero timeout does not wait.
		/// </summary>
		internal IDisposable? Clean()
		{
			IDisposable? entry = null;
			if (this.servers.Count > 0 && Monitor.TryEnter(this.serversLock, 0))
			{
				try
				{
					for (var i = this.servers.Count - 1; i >= 0; i--)
					{
						var e = this.servers[i];
						if (e.IsExpired)
						{
							this.servers.RemoveAt(i);
							entry = e;

							this.sizeCounter.Decrement();

							break;
						}
					}
				}
				finally
				{
					Monitor.Exit(this.serversLock);
				}
			}

			return entry;
		}

		/// <summary>
		/// Called from an entry's Dispose so that a discarded entry leaves the list.
		/// </summary>
		internal void RemoveEntry(DbServerEntry entry)
		{
			lock(this.serversLock)
			{
				this.servers.Remove(entry);
			}
		}

		public void Dispose()
		{
			lock(this.serversLock)
			{
				// Each entry's Dispose calls RemoveEntry, which re-enters this lock on the same
				// thread and removes the entry, and this loop relies on that to shrink the list.
				while(this.servers.Count > 0)
				{
					this.servers[0].Dispose();
				}
			}

			this.serversSemaphore.Dispose();

			this.sizeCounter.Dispose();
			this.callsPerSecondCounter.Dispose();
			this.durationCounter.Dispose();
			this.durationCounterBase.Dispose();
		}
	}
}
