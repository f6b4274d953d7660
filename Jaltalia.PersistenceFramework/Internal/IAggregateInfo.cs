/*
 * Describes an aggregate link: the kind of its root, the root and child table caches, and the
 * child's runtime type handle.
 */
using System;

namespace Jaltalia.PersistenceFramework.Internal
{	internal interface IAggregateInfo
	{
		bool IsRootMaster { get; }
		bool IsRootSetup { get; }
		bool IsRootTransactional { get; }
		ITableCache RootTable { get; }
		ITableCache ChildTable { get; }
		RuntimeTypeHandle ChildType { get; }
	}
}
