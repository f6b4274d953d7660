/*
 * A validation message factory for entities whose ShouldShow accepts every property and exception,
 * so no message is ever filtered out.
 */
using System;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework.Validation
{
	internal sealed class LocalizerValidationMessageFactory : EntityValidationMessageFactoryBase
	{
		internal LocalizerValidationMessageFactory(
			BusinessEntityBase entity)
			: base(entity)
		{
		}

		internal sealed override bool ShouldShow(
			IDataContextHelper helper,
			string property,
			Exception exception)
		{
			return true;
		}
	}
}
