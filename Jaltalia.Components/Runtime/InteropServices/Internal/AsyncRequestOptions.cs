/*
 * Carries the schedule date, object type and key, priority and queue id that AsyncRequest's
 * options constructor copies into a new request row. Create picks the source of these values from
 * the request's runtime type and the queue info passed by reference.
 */
using Jaltalia.Diagnostics;
using Jaltalia.Messaging;
using Jaltalia.Messaging.Internal;
using System;

namespace Jaltalia.Runtime.InteropServices.Internal
{
    internal readonly partial struct AsyncRequestOptions
    {
        internal DateTime ScheduleDate { get; }

        internal string ObjectType { get; }

        internal string ObjectKey { get; }

        internal int Priority { get; }

        internal int QueueId { get; }

        internal static AsyncRequestOptions Create(IRequestBase request, in MessageQueueRequestInfo info)
        {
            // Only IKeyedRequest supplies an object type and key of its own, so every other
            // request takes the CreateFallback path.
            if (request is not IKeyedRequest keyedRequest)
            {
                return CreateFallback(request, in info);
            }

            return CreateDefault(keyedRequest, in info);
        }

        private static AsyncRequestOptions CreateDefault(IKeyedRequest request, in MessageQueueRequestInfo info)
        {
            // Takes the delay, priority and queue id from the queue info and the object identity
            // from the request.
            return new AsyncRequestOptions(info.Delay, info.Priority, info.QueueId, request.ObjectType, request.ObjectKey);
        }

        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(AsyncRequestOptions));

        public override string ToString()
        {
            return $"{{ScheduleDate: {this.ScheduleDate}; ObjectType: {this.ObjectType}; ObjectKey: {this.ObjectKey}; Priority: {this.Priority}; QueueId: {this.QueueId}}}";
        }

        private static readonly TimeSpan defaultDelay = new TimeSpan(hours: 0, minutes: 10, seconds: 0);
    }
}
