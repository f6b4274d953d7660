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
  [ServiceContract(Namespace = "http://jaltalia.com/Messaging", SessionMode = SessionMode.NotAllowed)]
  internal interface IRequestMessageServletHost<TRequest, TReply> where TRequest : RequestMessageBase<TRequest, TReply>
  {
    /// <summary>
    /// Execute a message and return the result
    /// </summary>
    /// <param name="request">Message to execute</param>
    /// <returns>Type of reply</returns>
    [OperationContract]
    [FaultContract(typeof(FaultDetail))]
    Task<TReply> Execute(TRequest request);

    /// <summary>
    /// Abort execution of a long-running message
    /// </summary>
    /// <param name="metadata">Request metadata</param>
    [OperationContract(IsOneWay = true)]
    void Cancel(RequestMetadata metadata);
  }

  /// <summary>
  /// One-way and two-way request servlet service contract
  /// </summary>
  /// <typeparam name="TRequest">Message Type</typeparam>
  [ServiceContract(Namespace = "http://jaltalia.com/Messaging", SessionMode = SessionMode.NotAllowed)]
  internal interface IServletHost<in TRequest> where TRequest : RequestBase<TRequest>
  {
    /// <summary>
    /// Execute a message and return the result
    /// </summary>
    /// <param name="request">Message to execute</param>
    /// <param name="metadata">Request metadata</param>
    [OperationContract]
    [FaultContract(typeof(FaultDetail))]
    Task Execute(TRequest request, RequestMetadata metadata);

    /// <summary>
    /// Abort execution of a long-running message
    /// </summary>
    /// <param name="metadata">Request metadata</param>
    [OperationContract(IsOneWay = true)]
    void Cancel(RequestMetadata metadata);
  }

  /// <summary>
  /// One-way and two-way request servlet service contract
  /// </summary>
  /// <typeparam name="TRequest">Message Type</typeparam>
  [ServiceContract(Namespace = "http://jaltalia.com/Messaging", SessionMode = SessionMode.NotAllowed)]
  internal interface IMessageServletHost<TRequest, TReply> where TRequest : RequestBase<TRequest, TReply>
  {
    /// <summary>
    /// Execute a message and return the result
    /// </summary>
    /// <param name="message">Message to execute</param>
    /// <returns>Type of reply</returns>
    [OperationContract]
    [FaultContract(typeof(FaultDetail))]
    Task<TReply> Execute(RequestMessage<TRequest, TReply> message);

    /// <summary>
    /// Abort execution of a long-running message
    /// </summary>
    /// <param name="metadata">Request metadata</param>
    [OperationContract(IsOneWay = true)]
    void Cancel(RequestMetadata metadata);
  }
}
