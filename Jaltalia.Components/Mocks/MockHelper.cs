using Jaltalia.Collections.Concurrent.Internal;
using Jaltalia.Data.Interfaces;
using Jaltalia.Internal;
using Jaltalia.Locking;
using Jaltalia.Reflection;
using Jaltalia.ServiceModel.Internal;
using System;
using System.Reflection;

namespace Jaltalia.Mocks
{
	/// <summary>
	/// Initializes and cleans the DataAccess mocks from other assemblies. When calling from another assembly, the calling assembly firsts have to called.<br/>
	/// <see href="{@DocBlob:Doc/Manual_JaltaliaMockDataAccess.htm}">DataAccess Mocks</see>
	/// </summary>
	public static class MockHelper
	{
		/// <summary>
		/// Initializes the mock classes for the DataAccess. Initialize with the calling assembly.
		/// </summary>
		public static void InitializeDataAccessMocks()
		{
			// GetCallingAssembly returns the assembly of this method's caller. This call has to
			// stay in the public method; moving it into a helper would return this library's
			// assembly.
			Assembly callingAssembly = Assembly.GetCallingAssembly();
			InitializeDataAccessMocksCore(callingAssembly);
		}

		/// <summary>
		/// Initializes the mock classes for the DataAccess.
		/// </summary>
		/// <typeparam name="TCaller">Type of caller whose assembly to use for initialization.
		/// If <typeparamref name="TCaller"/> is <c><see langword="dynamic"/></c>, that will be the current assembly.</typeparam>
		public static void InitializeDataAccessMocks<TCaller>()
		{
			Assembly callingAssembly = typeof(TCaller).Assembly;
			InitializeDataAccessMocksCore(callingAssembly);
		}

		private static void InitializeDataAccessMocksCore(Assembly caller)
		{
			// Cleaning up first means that a repeated initialization starts with reset statistics
			// and a fresh WcfManager.
			CleanupDataAccessMocks();

			// Clients created from now on wrap a JaltaliaServerManagerMock instead of opening a
			// real connection.
			WcfManager<IJaltaliaServerManager>.DefaultInstance.Initialize(new WcfClientFactoryMock<IJaltaliaServerManager, JaltaliaServerManagerMock>());
			JaltaliaServerManagerMock.MetaTableResourceAssembly = caller;
			// Resource names start with the caller's default namespace. For example, "My.Tests"
			// gives "My.Tests.Mocks.MockXml.MetaTable." for meta tables.
			string assemblyName = caller.GetDefaultNamespace();

			JaltaliaServerManagerMock.MetaTableResourceBase = assemblyName + ".Mocks.MockXml.MetaTable.";
			JaltaliaServerManagerMock.BusinessEntityResourceAssembly = caller;
			JaltaliaServerManagerMock.BusinessEntityResourceBase = assemblyName + ".Mocks.MockXml.BusinessEntity.";
			JaltaliaServerManagerMock.QueryDataResourceAssembly = caller;
			JaltaliaServerManagerMock.QueryDataResourceBase = assemblyName + ".Mocks.MockXml.QueryData.";
			JaltaliaServerManagerMock.ArchivingResourceBase = assemblyName + ".Mocks.MockXml.Archiving.";
			InterfaceImplementationInspector.LoadImplementationLibraries();
		}

		/// <summary>
		/// Cleans the mocks of the DataAccess.
		/// </summary>
		public static void CleanupDataAccessMocks()
		{
			WcfManager.Cleanup();
			CleanupStatistics();
		}

		private static void CleanupStatistics()
		{
			JaltaliaServerManagerMock.Reset();
			JaltaliaServerManagerMock.LockManager.Reset();
		}

		/// <summary>
		/// Terminates all threads that were started by a <see cref="ProducerConsumerQueueBase"/> or <see cref="PoolBoy"/> so a test session does not hang.
		/// </summary>
		public static void TerminateWorkerThreads()
		{
			PoolBoy.Terminate();

			// The termination cannot be guaranteed since the queue is producer/consumers and a worker can be in a busy state during the termination.
			ProducerConsumerQueueBase.TerminateAll();
		}

		/// <summary>
		/// Gets how often an action on a <see cref="JaltaliaServerManagerMock"/> was called.
		/// </summary>
		public static int SelectDataCalls => JaltaliaServerManagerMock.SelectDataCalls;

		/// <summary>
		/// Gets how often an action on a <see cref="JaltaliaServerManagerMock"/> was called.
		/// </summary>
		public static int UpdateDataCalls => JaltaliaServerManagerMock.UpdateDataCalls;

		/// <summary>
		/// Gets the number of affected records from the last update that was sent.
		/// </summary>
		public static int LastAffectedRecords => JaltaliaServerManagerMock.LastAffectedRecords;

		/// <summary>
		/// Gets the changes from the last update that was sent.
		/// </summary>
		public static System.Collections.Generic.ICollection<UpdateDatabase>? LastChanges => JaltaliaServerManagerMock.LastChanges;

		/// <summary>
		/// Acquires a lock in the <see cref="ClientLockManagerMock"/>.
		/// </summary>
		public static void AcquireLock(ILockOwner lockOwner, string? databaseName, string? schemaName, string? tableName, string entityKey)
		{
			// The single key is wrapped in an array so that the batch acquire can be used.
			System.Collections.Generic.IList<LockKey> keys = new[] { new LockKey(new TableIdentifier(databaseName, schemaName, tableName), entityKey) };
			// If the lock is not granted within ten minutes, this throws. A test therefore fails
			// at setup instead of running without the lock.
			if (!ClientLockManager.Instance.TryAcquireLocks(lockOwner, TimeSpan.FromMinutes(10), keys, out _))
			{
				throw new InvalidOperationException(ComponentErrors.AcquireLockFailed);
			}
		}
	}
}
