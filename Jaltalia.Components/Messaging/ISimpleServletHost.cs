using System.ServiceModel;
using System.Threading.Tasks;
using Jaltalia.ServiceModel;

namespace Jaltalia.Messaging
{
  /// <summary>
  /// One-way and two-way simple request servlet service contract
  /// </summary>
  /// <typeparam name="TRequest">Message Type</typeparam>
  [ServiceContract(Namespace = "http://jaltalia.com/Messaging", SessionMode = SessionMode.NotAllowed)]
  internal interface ISimpleServletHost<in TRequest> where TRequest : RequestBase<TRequest>
  {
    /// <summary>
    /// Execute a message and return the result
    /// </summary>
    /// <param name="request">Message to execute</param>
    /// <returns>Type of reply</returns>
    [OperationContract]
    [FaultContract(typeof(FaultDetail))]
    Task Execute(TRequest request);
  }

  /// <summary>
  /// One-way and two-way simple request servlet service contract
  /// </summary>
  /// <typeparam name="TRequest">Message Type</typeparam>
  [ServiceContract(Namespace = "http://jaltalia.com/Messaging", SessionMode = SessionMode.NotAllowed)]
  internal interface ISimpleServletHost<in TRequest, TReply> where TRequest : RequestBase<TRequest, TReply>
  {
    /// <summary>
    /// Execute a message and return the result
    /// </summary>
    /// <param name="request">Message to execute</param>
    /// <returns>
    /// Type of reply
    /// </returns>
    [OperationContract]
    [FaultContract(typeof(FaultDetail))]
    Task<TReply> Execute(TRequest request);
  }
}
