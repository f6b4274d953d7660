/*
 * Writes a line number into an item of the generic type TItem.
 */
namespace Jaltalia.Extensions.Internal;

internal interface ILineNumberProperty<TItem>
{
	void Write( TItem item, int lineNumber );
}
