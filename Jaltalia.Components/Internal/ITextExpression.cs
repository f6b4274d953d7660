/*
 * Evaluates an expression against an object value and returns the resulting text.
 */
namespace Jaltalia.Internal;

internal interface ITextExpression
{
	string Evaluate( object value );
}
