using System.Collections.Specialized;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework.Internal

{	internal interface IBusinessEntityList<TData> : IBusinessEntityList
		where TData : class, new()
	{
		IRowListController<TData> Controller { get; }

		///	<summary>Defines wether an <see cref="IBusinessEntityList"/> has been filled from the database.</summary>
		bool IsNew { get; }

		#region Methods
		void RowListChanged(IRowListController<TData> sender, NotifyCollectionChangedEventArgs args);
		#endregion
	}
}
