/*
 * Lets subscribers to the static EntityLoading event veto loading an entity; with no subscribers,
 * loading is allowed.
 */
using System;
using Jaltalia.PersistenceFramework;
using Jaltalia.Windows.Forms.Internal;

namespace Jaltalia.Windows.Forms
{
	public static class ViewModelEvents
	{
		public static event EventHandler<CheckEntityEventArgs> EntityLoading;

		internal static bool TryLoadEntity(object sender, IBusinessEntity entity)
		{
			// Copied to a local so the null check and the call use the same handler.
			var handler = EntityLoading;

			if (handler == null)
				return true;

			var e = new CheckEntityEventArgs(entity);
			handler(sender, e);
			return !e.Cancel;
		}

		internal static void EnsureLoadEntity(object sender, IBusinessEntity entity)
		{
			if (entity == null)
				return;

			if (!TryLoadEntity(sender, entity))
				throw ExceptionBuilder.EntityNotFound(entity.GetType(), entity.Key);
		}
	}
}
