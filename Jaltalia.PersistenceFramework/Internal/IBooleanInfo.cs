/*
 * Supplies the stored values for true and false; either may be null.
 */
namespace Jaltalia.PersistenceFramework.Internal
{	internal interface IBooleanInfo
	{	object? TrueValue { get; }
		object? FalseValue { get; }
	}
}
