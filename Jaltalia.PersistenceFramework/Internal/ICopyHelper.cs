/*
 * Copies members from a source to a target, honoring copy options and skipping excluded
 * properties.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Jaltalia.PersistenceFramework.Internal
{	internal interface ICopyHelper
	{
		#region Methods
		void Copy(object source, object target, CopyPropertiesOptions options, ICollection<PropertyInfo> exclusions);
		#endregion
	}
}
