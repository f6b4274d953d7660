/*
 * Marker attributes with no members for request classes; only the tenant marker is not inherited.
 */
using System;

namespace Jaltalia.Messaging
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class NeutralApplicationModeRequestAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class NeutralTenantRequestAttribute : Attribute
	{
	}
}
