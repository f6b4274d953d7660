/*
 * A stack of RequestExecutionInfo entries with Push and Pop, exposing the first, current and last
 * entries.
 */
namespace Jaltalia.Messaging.Internal;

internal interface IRequestExecutionStack
{
	void Push( RequestExecutionInfo executionInfo );
	void Pop();
	RequestExecutionInfo First { get; }
	RequestExecutionInfo Current { get; }
	RequestExecutionInfo Last { get; }
}
