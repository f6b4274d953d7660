/*
 * Acts as the reference root for lists that belong to no aggregate: it reports no aggregate root
 * and fixed false flags. Delete-on-remove and list context are on only when a setup cache is
 * supplied. Refresh goes to that setup cache if there is one, otherwise to a refresh query over
 * the given row list.
 */
using System.Diagnostics;
using Jaltalia.Configuration;

namespace Jaltalia.PersistenceFramework.Internal
{
	internal sealed class FloatingReferenceRoot : IReferenceRoot
	{
		private readonly StackTrace creationStack;
		private readonly ISetupCache setupCache;

		/// <summary>
		/// Read once per closed type; when false, no stack is captured and CreationStack stays
		/// null.
		/// </summary>
		static readonly bool needCreationStack = ConfigurationHelper.Get("NeedReferenceRootCreationStack", false);

		internal FloatingReferenceRoot(ISetupCache setupCache)
		{
			this.setupCache = setupCache;
			if (needCreationStack)
			{
				creationStack = new StackTrace();
			}
		}

		IAggregateRoot IReferenceRoot.AggregateRoot => null;

		bool IReferenceRoot.DeleteOnRemove => setupCache != null;

		bool IReferenceRoot.IsAggregateMember => false;

		bool IReferenceRoot.EntitiesInListContext => setupCache != null;

		bool IReferenceRoot.IsSingle => false;

		bool IReferenceRoot.IsNew => false;

		bool IReferenceRoot.IsTransactional => false;

		bool IReferenceRoot.MustRefresh
		{
			get => false;
			set { }
		}

		void IReferenceRoot.OnAddingNew(System.ComponentModel.AddingNewEventArgs eventArgs) { }

		void IReferenceRoot.Refresh(IContextAwareController rowList)
		{
			if (setupCache != null)
			{
				setupCache.Refresh();
			}
			else
			{
				RefreshQuery.Execute(rowList);
			}
		}

		void IReferenceRoot.ListChanged() { }

		StackTrace IReferenceRoot.CreationStack => creationStack;
	}
}
