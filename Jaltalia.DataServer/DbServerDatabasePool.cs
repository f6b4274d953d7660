/*
 * Lends database servers for one configured database by routing each application to its own
 * application pool. The application name is resolved once, then cached, to a pool name: the
 * application itself if the database configures it, else the first of its groups that is
 * configured. Pools are created on first use and shared afterwards, and Clean and
 * TryGetActiveServer walk all of them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Jaltalia.Collections.Concurrent;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Server.Diagnostics;
using Jaltalia.Diagnostics;

namespace Jaltalia.Data.Server
{
	public sealed class DbServerDatabasePool : IDisposable
	{
		private readonly DatabaseConfigurationElement dbConfig;
		private JaltaliaPerformanceCounter performanceCounter;

		private readonly ICacheDictionary<string, ApplicationPoolingInfo> applicationInfo = new CacheDictionary<string, ApplicationPoolingInfo>();
		private readonly ICacheDictionary<string, DbServerApplicationPool> pools = new CacheDictionary<string, DbServerApplicationPool>();

		public DbServerDatabasePool(string databaseName)
		{
			var config = JaltaliaServerConfigurationSection.AllSettings.SelectMany(settings => settings.Databases).FirstOrDefault(db => db.Name == databaseName);
			// An unknown database name fails here rather than on the first request.
			this.dbConfig = config ?? throw new ConfigurationErrorsException(ServerErrors.DatabaseUnknown.FormatWith(databaseName));

			// Counts the application pools created for this database.
			this.performanceCounter = JaltaliaPerformanceCounter.Get(PoolPerformance.PoolSize, databaseName);
		}

		public DbServerWrapper GetServer(string applicationName, bool beginTransaction, string cancellationId)
		{
			var poolName = this.GetPoolNameForApplication(applicationName);
			if (!this.pools.TryGetValue(poolName, out var pool))
			{
				pool = new DbServerApplicationPool(this.dbConfig, poolName);
				// If another thread added a pool under the same name first, the new pool is
				// disposed and the stored one is used, so each name keeps one pool.
				if (this.pools.TryAdd(poolName, pool))
				{
					this.performanceCounter.Increment();
				}
				else
				{
					pool.Dispose();
					pool = this.pools[poolName];
				}
			}

			return pool.GetServer(beginTransaction, cancellationId);
		}

		internal bool TryGetActiveServer(string cancellationId, [NotNullWhen(true)] out DbServerEntry? entry)
		{
			foreach(var pool in this.pools.Values)
			{
				if (pool.TryGetActiveServer(cancellationId, out entry))
				{
					return true;
				}
			}

			entry = null;
			return false;
		}

		private string GetPoolNameForApplication(string applicationName)
		{
			var info = this.GetApplicationInfo(applicationName);
			// Unknown applications are cached too, so each later request fails here without
			// repeating the configuration search.
			if (!info.IsKnownApplication)
			{
				throw new ConfigurationErrorsException(ServerErrors.DatabaseNotConfiguredForApplication.FormatWith(this.dbConfig.Name, applicationName));
			}

			return info.PoolName;
		}

		private ApplicationPoolingInfo GetApplicationInfo(string applicationName)
		{
			return this.applicationInfo.GetValue(applicationName, this.GetApplicationInfoCore);
		}

		/// <summary>
		/// For example, an application without its own entry that belongs to a configured group
		/// gets that group's pool, which it shares with every other member resolving to the same
		/// group.
		/// </summary>
		private ApplicationPoolingInfo GetApplicationInfoCore(string applicationName)
		{
			// first check the real application name
			if (this.HasApplicationConfiguration(applicationName))
			{
				return new ApplicationPoolingInfo(true, applicationName);
			}

			// now check groups
			foreach(var group in ApplicationGroupConfigurationElementCollection.GetGroups(applicationName))
			{
				if (this.HasApplicationConfiguration(group))
				{
					return new ApplicationPoolingInfo(true, group);
				}
			}

			return new ApplicationPoolingInfo(false, applicationName);
		}

		private bool HasApplicationConfiguration(string applicationName)
		{
			return this.dbConfig.Applications.FirstOrDefault(application => application.Name == applicationName) != null;
		}

		public int Size => this.pools.Count;

		/// <summary>
		/// Stops at the first pool that yields an expired entry, so each call removes at most one
		/// entry across the whole database.
		/// </summary>
		internal IDisposable? Clean()
		{
			IDisposable? entry = null;
			foreach(var pool in this.pools.Values)
			{
				entry = pool.Clean();
				if (entry != null) return entry;
			}

			return entry;
		}

		public void Dispose()
		{
			foreach(var pool in this.pools.Values)
			{
				pool.Dispose();
			}
			this.pools.Clear();

			this.performanceCounter?.Dispose();
			this.performanceCounter = null;
		}
	}

	/// <summary>
	/// Result of resolving an application name: whether the database knows it and which pool name
	/// to use.
	/// </summary>
	internal sealed class ApplicationPoolingInfo
	{
		internal ApplicationPoolingInfo(bool isKnownApplication, string poolName)
		{
			this.IsKnownApplication = isKnownApplication;
			this.PoolName = poolName;
		}

		internal bool IsKnownApplication { get; }
		internal string PoolName { get; }
	}
}
