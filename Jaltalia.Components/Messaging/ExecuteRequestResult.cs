/*
 * Wraps a reply ValueTask with an optional request id, and runs DataContractValidator on the reply
 * during construction, but only if the task has already completed without fault. A failure stays
 * inside the task until the caller reads Result or RequestId.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Jaltalia.Serialization;
using JetBrains.Annotations;

namespace Jaltalia.Messaging
{
	internal readonly struct ExecuteRequestResult<TReply>
	{
		private readonly string? requestId;

		internal ExecuteRequestResult(ValueTask<TReply> task, string? requestId = null,
				bool shouldValidate = true)
		{
			Task = task;
			this.requestId = requestId;

			// A pending task is not validated here, because reading Result at this point would
			// block or be invalid.
			if (shouldValidate && task.IsCompleted && !task.IsFaulted)
			{
				DataContractValidator.Validate(task.Result!);
			}
		}

		internal ValueTask<TReply> Task { get; }

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal TReply Result => Task.Result;

		internal string? RequestId
		{
			get
			{
				if (Task.IsFaulted)
				{
					// Rethrows the task's stored exception, so asking a failed request for its id
					// surfaces the failure.
					Task.GetAwaiter().GetResult();
				}

				return requestId;
			}
		}

		internal void Finish()
		{
			// Reading Result rethrows a fault; a null reply returns early.
			TReply result = Result;

			if (result == null)
				return;

			result.GetHashCode();
		}
	}
}
