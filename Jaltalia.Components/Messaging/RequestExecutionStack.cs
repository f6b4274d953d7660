/*
 * Tracks nested request executions per logical call flow. The logical CallContext slot holds only
 * the id of the top entry, and the static dictionary maps that id to an immutable stack snapshot.
 * Because the logical call context flows into async continuations, each flow resolves its own
 * stack. Push stores a new snapshot under the pushed info's id and points the slot at it. Pop
 * removes that key and points the slot at the new top.
 */
using Jaltalia.Messaging.Internal;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using Jaltalia.Diagnostics;
using Jaltalia.Internal;
using Jaltalia.ServiceModel;
using JetBrains.Annotations;

namespace Jaltalia.Messaging
{
	internal sealed class RequestExecutionStack : IRequestExecutionStack
	{
		internal static IRequestExecutionStack Instance { get; } =
				new RequestExecutionStack();

		private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(RequestExecutionStack));

		private const string Identifier = "RequestExecutionStack";

		/// <summary>
		/// Keyed by RequestExecutionInfo.Id; after Push A(1) and then B(2), this holds {1: [A], 2:
		/// [B, A]} and the slot holds 2.
		/// </summary>
		private static readonly ConcurrentDictionary<int, ImmutableStack<RequestExecutionInfo>>
				executionInfoItems = new ConcurrentDictionary<int, ImmutableStack<RequestExecutionInfo>>();

		/// <summary>
		/// Instance field on the singleton, so it is shared by all flows; the weak reference lets a
		/// popped info be collected.
		/// </summary>
		private Jaltalia.Internal.WeakReference<RequestExecutionInfo>? lastExecutionInfo;

		/// <summary>
		/// Used when tracking is switched on or off, dropping every flow's snapshots and freeing
		/// the named slot.
		/// </summary>
		internal static void Clear()
		{
			executionInfoItems.Clear();
			CallContext.FreeNamedDataSlot(Identifier);
		}

		private RequestExecutionStack()
		{
		}

		private static ImmutableStack<RequestExecutionInfo> ExecutionInfoItems
		{
			get
			{
				object id = CallContext.LogicalGetData(Identifier);

				// With no id in the slot, or a stale id, the flow sees an empty stack.
				if (id == null ||
					!executionInfoItems.TryGetValue((int)id, out var stack))
				{
					stack = ImmutableStack<RequestExecutionInfo>.Empty;
				}

				return stack;
			}
		}

		public void Push(RequestExecutionInfo executionInfo)
		{
			ImmutableStack<RequestExecutionInfo> updatedStack =
					ExecutionInfoItems.Push(executionInfo);

			// A duplicate Id makes TryAdd fail; the push is then dropped and the slot keeps its
			// old id.
			if (!executionInfoItems.TryAdd(executionInfo.Id, updatedStack))
			{
				logger.WarnFormat("executionInfos.TryAdd failed for {0}", executionInfo);
				return;
			}

			CallContext.LogicalSetData(Identifier, executionInfo.Id);
		}

		public void Pop()
		{
			ImmutableStack<RequestExecutionInfo> stack = ExecutionInfoItems;

			if (stack.IsEmpty)
			{
				logger.Warn("RequestExecutionStack is empty!");
				return;
			}

			ImmutableStack<RequestExecutionInfo> updatedStack =
					stack.Pop(out RequestExecutionInfo removedItem);

			lastExecutionInfo = new Jaltalia.Internal.WeakReference<RequestExecutionInfo>(removedItem);

			// Popping B from the example leaves {1: [A]} and sets the slot to 1, which still
			// resolves to A's snapshot.
			executionInfoItems.TryRemove(
					removedItem.Id, out ImmutableStack<RequestExecutionInfo> removed);

			if (updatedStack.IsEmpty)
			{
				CallContext.LogicalSetData(Identifier, null);
			}
			else
			{
				CallContext.LogicalSetData(Identifier, updatedStack.Peek().Id);
			}
		}

		/// <summary>
		/// Returns the very first element of the execution info stack or else
		/// <see cref="RequestExecutionInfo.Empty"/>.
		/// </summary>
		public RequestExecutionInfo First
			=> ExecutionInfoItems.LastOrDefault() ?? RequestExecutionInfo.Empty;

		/// <summary>
		/// Returns the top element of the execution info stack or else
		/// <see cref="RequestExecutionInfo.Empty"/>.
		/// </summary>
		public RequestExecutionInfo Current
			=> ExecutionInfoItems.FirstOrDefault() ?? RequestExecutionInfo.Empty;

		/// <summary>
		/// Returns the top element of the execution info stack. If the stack is
		/// empty, the most recently removed element, or else
		/// <see cref="RequestExecutionInfo.Empty"/>.
		/// </summary>
		public RequestExecutionInfo Last
			=> ExecutionInfoItems.FirstOrDefault() ??
					lastExecutionInfo?.Target ?? RequestExecutionInfo.Empty;
	}
}
