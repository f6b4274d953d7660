using Jaltalia.Diagnostics;
using Jaltalia.Messaging.Internal;

namespace Jaltalia.Runtime.InteropServices.Internal;

internal readonly partial struct AsyncRequestOptions
{
    /// <summary>
    /// The request runs <paramref name="delay"/> from now.
    /// </summary>
    internal AsyncRequestOptions(TimeSpan delay, long priority, long queueId, string? objectType, string? objectKey)
    {
        ScheduleDate = EnvironmentHelper.Now + delay;
        Priority = (int)priority;
        QueueId = (int)queueId;
        ObjectType = objectType!;
        ObjectKey = objectKey!;
    }

    /// <summary>
    /// A request without key is queued under its type name and no object key.
    /// </summary>
    private static AsyncRequestOptions CreateFallback(IRequestBase request, in MessageQueueRequestInfo info)
    {
        logger.DebugFormat("CreateFallback({0}) - request has no object key", request.GetType().Name);
        return new AsyncRequestOptions(info.Delay, info.Priority, info.QueueId, request.GetType().Name, null);
    }
}
