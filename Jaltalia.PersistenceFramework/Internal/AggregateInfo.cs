/*
 * Links a child data type to the root data type of its aggregate. The constructor registers the
 * instance with the child type's persistence info and as an aggregate child of the root type. Its
 * interface members read the root's flags and both types' table caches from static generic state.
 */
using System;

namespace Jaltalia.PersistenceFramework.Internal
{
	internal sealed class AggregateInfo<TData, TRootData> : IAggregateInfo
		where TData : class, new()
		where TRootData : class, new()
	{
		#region Constructor

		internal AggregateInfo()
		{
			PersistenceInfo<TData>.Add(this);
			PersistenceInfo<TRootData>.AddAggregateChild(this);
		}
		#endregion

		bool IAggregateInfo.IsRootMaster => PersistenceInfo<TRootData>.IsMaster;
		bool IAggregateInfo.IsRootSetup => PersistenceInfo<TRootData>.IsSetup;
		bool IAggregateInfo.IsRootTransactional => PersistenceInfo<TRootData>.IsTransactional;
		ITableCache IAggregateInfo.RootTable => TableCache<TRootData>.Instance;
		ITableCache IAggregateInfo.ChildTable => TableCache<TData>.Instance;

		RuntimeTypeHandle IAggregateInfo.ChildType => typeof(TData).TypeHandle;
	}
}
