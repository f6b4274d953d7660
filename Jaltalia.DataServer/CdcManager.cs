/*
 * Collects change sets from database updates and hands them to every configured change-capture
 * provider through a background queue. The provider list is built once, from all server
 * configuration sections, when the class is first used. Capture counts as enabled only if at least
 * one provider initialized. ReviseMetaTable decides which columns get logged, and LogChanges
 * enqueues a set. DispatchChangeSet, called by the queue, passes each set to the providers in
 * order. Cleanup stops capture, lets the queue dispatch what it holds and then disposes the
 * providers.
 */
using Jaltalia.Collections.Concurrent;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server.Diagnostics;
using Jaltalia.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Jaltalia.Data.Server
{
	/// <summary>
	/// Initiates update logging for tables with monitored columns.
	/// </summary>
	internal static class CdcManager
	{
		#region Fields

		private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(CdcManager));
		private static readonly JaltaliaPerformanceCounter queueSizeCounter = JaltaliaPerformanceCounter.Get(CdcPerformance.QueueSize);
		/// <summary>
		/// Set by CreateProviders while the providers field below is initialized; since this field
		/// has no initializer of its own, it keeps that value.
		/// </summary>
		private static bool isEnabled;
		private static ProducerConsumerQueue<CdcChangeSet> queue;
		private static readonly List<ICdcProvider> providers = CreateProviders();

		#endregion Fields

		#region Properties

		private static ProducerConsumerQueue<CdcChangeSet> Queue
		{
			get
			{
				// Created on the first enqueue, with DispatchChangeSet as the method that handles
				// each set; only one instance is kept in the field even when first calls race.
				return LazyInitializer.EnsureInitialized(ref queue, () => new ProducerConsumerQueue<CdcChangeSet>(DispatchChangeSet, int.MaxValue));
			}
		}

		#endregion Properties

		#region Methods

		private static List<ICdcProvider> CreateProviders()
		{
			var configs = JaltaliaServerConfigurationSection.AllSettings.SelectMany(settings => settings.CdcProviders);

			var providers = new List<ICdcProvider>();
			foreach (CdcProviderConfigurationElement config in configs)
			{
				try
				{
					var provider = (ICdcProvider)Activator.CreateInstance(config.ProviderType);
					provider.Initialize(config);
					providers.Add(provider);
				}
				catch (Exception exception)
				{
					// A provider that fails to construct or initialize is logged and left out, and
					// the others still load.
					logger.Warn(ServerErrors.InitializingCdcProviderFailed.FormatWith(config.Name), exception);
				}
			}

			isEnabled = providers.Count > 0;
			return providers;
		}

		public static void ReviseMetaTable(MetaTable table)
		{
			// When no provider loaded, or after Cleanup, columns keep their own logging settings.
			if (!isEnabled)
				return;

			// A provider that revises the table alone takes over. Otherwise non-key columns that
			// are not logged fall back to logging changes.
			if (providers.Any(provider => provider.TryReviseMetaTable(table)))
				return;

			foreach (MetaColumn column in table.Columns)
				if (column.LogChanges == LogChangesKind.Never &&
					column.PrimaryKeyIndex < 0)
					column.LogChanges = LogChangesKind.OnlyWhenChanged;
		}

		public static void LogChanges(UpdateDatabase changeSet, string userIdentifier)
		{
			if (!isEnabled || !changeSet.HasLogValues)
				return;

			// The set's change date is taken here, at enqueue time, and the set keeps only tables
			// that have log values. The counter rises here and falls in DispatchChangeSet, so it
			// tracks sets not yet dispatched.
			Queue.Enqueue(new CdcChangeSet(changeSet, userIdentifier));
			queueSizeCounter.Increment();
		}

		private static void DispatchChangeSet(CdcChangeSet changeSet)
		{
			// Decremented before the providers run, so a set that fails is still taken off the
			// count.
			queueSizeCounter.Decrement();
			try
			{
				// Providers run in list order. One that throws stops the rest for this set, and
				// the exception is logged and rethrown to the queue.
				providers.ForEach(provider => provider.LogChangeSet(changeSet));
			}
			catch (Exception exception)
			{
				logger.Error(ServerErrors.LoggingChangeSetFailed.FormatWith(changeSet), exception);
				throw;
			}
		}

		public static void Cleanup()
		{
			isEnabled = false;
			// Disposing the queue dispatches the sets already queued, so it goes before the providers.
			queue?.Dispose();
			queue = null;

			foreach (var disposableProvider in providers.OfType<IDisposable>())
				disposableProvider.Dispose();
			providers.Clear();
		}

		public static void Flush()
		{
			// Does nothing until a set has been enqueued, and again after Cleanup, because the
			// queue does not exist then.
			queue?.Flush();
		}

		#endregion Methods
	}
}
