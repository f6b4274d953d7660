using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Threading.Tasks;
using Jaltalia.Messaging.Internal;
using Jaltalia.ServiceModel;

namespace Jaltalia.Messaging
{

  /// <summary>
  /// One-way and two-way request servlet service contract
  /// </summary>
  /// <typeparam name="TRequest">Message Type</typeparam>
  /// <exclude />
  [EditorBrowsable(EditorBrowsableState.Never)]
  [ServiceContract(Namespace = "http://jaltalia.com/Messaging", SessionMode = SessionMode.NotAllowed)]
  public interface IServletHost<in TRequest, TReply> where TRequest : RequestBase<TRequest, TReply>
  {
    /// <summary>
    /// Execute a message and return the result
    /// </summary>
    /// <param name="request">Message to execute</param>
    /// <param name="metadata">Request metadata</param>
    /// <returns>Type of reply</returns>
    [OperationContract]
    [FaultContract(typeof(FaultDetail))]
    Task<TReply> Execute(TRequest request, RequestMetadata metadata);

    /// <summary>
    /// Abort execution of a long-running message
    /// </summary>
    /// <param name="metadata">Request metadata</param>
    [OperationContract(IsOneWay = true)]
    void Cancel(RequestMetadata metadata);
  }
}
