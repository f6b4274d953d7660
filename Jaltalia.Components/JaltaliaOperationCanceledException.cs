using System.Runtime.Serialization;

namespace Jaltalia
{
    /// <summary>
    /// A cancelled server operation, carrying the cancellation id of the request so the client can match
    /// the fault to its own cancellation.
    /// </summary>
    [Serializable]
    public sealed class JaltaliaOperationCanceledException : OperationCanceledException
    {
        private const string TagCancellationId = "CancellationId";

        public JaltaliaOperationCanceledException(OperationCanceledException exception, string cancellationId)
            : base(exception?.Message, exception, exception?.CancellationToken ?? CancellationToken.None)
        {
            CancellationId = cancellationId;
        }

        private JaltaliaOperationCanceledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            CancellationId = info.GetString(TagCancellationId);
        }

        public string CancellationId { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(TagCancellationId, CancellationId);
        }
    }
}
