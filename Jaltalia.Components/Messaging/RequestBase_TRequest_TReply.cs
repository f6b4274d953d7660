using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;
using Jaltalia.Diagnostics;
using Jaltalia.Extensions;
using Jaltalia.Messaging.Internal;
using Jaltalia.Serialization;
using Jaltalia.Xml;

namespace Jaltalia.Messaging;

/// <summary>
///   Base class for all processable requests that do return a result by reply.
/// </summary>
/// <typeparam name="TRequest">
///   The type of this request.
/// </typeparam>
/// <typeparam name="TReply">
///   The type of the reply or response.
/// </typeparam>
/// <remarks>
///   <para>C# 9.0</para>
/// </remarks>
[DataContract(Namespace = "http://services.example/Messaging")]
[Reply("TReply")]
public abstract class RequestBase<TRequest, TReply> : RequestBase, IRequestBase where TRequest : RequestBase<TRequest, TReply>
{
  #region Constructors

  /// <summary>
  ///   Creates a new instance of the <see cref="RequestBase{TRequest, TReply}" /> class.
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 9.0</para>
  /// </remarks>
  protected RequestBase()
  {
  }

  #endregion Constructors

  #region Nested Types

  /// <summary>
  ///   Wrapper for asynchronously execute reply-returning requests.
  /// </summary>
  [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification="Dev: Das ist hier so beabsichtigt, um bei der Deklaration keine spitzen Klammern zu erzwingen!")]
  public class AsyncResult : AsyncRequestResult, IAsyncRequestResult, INotifyCompletion
  {
    #region Constructors

    /// <summary>
    /// Stays default until ExecuteRequest stores the dispatcher's reply; Reply reads it only after
    /// the task has completed.
    /// </summary>
    private TReply? reply;

    /// <summary>
    ///   Creates a new instance of the <see cref="RequestBase{TRequest, TReply}.AsyncResult" /> class.
    /// </summary>
    ///
    /// <param name="request">
    ///   The request or procedure proxy to execute asynchronously.
    /// </param>
    internal AsyncResult(TRequest request) : this(request, default, null)
    {
      // Only a result that can be waited on starts the dispatcher call; a subclass that returns
      // false for CanWait, such as the queue result, skips it, because the virtual CanWait
      // resolves to the derived override even during this base constructor.
      if (CanWait)
      {
        Task = ExecuteRequest();

        // ExecuteRequest runs synchronously up to its first incomplete await, so a failure raised
        // before that point is already on the task; rethrowing here makes the constructor throw
        // instead of handing back a result that has already failed.
        if (Task.IsFaulted)
        {
          // GetResult rethrows the original exception unwrapped, not an AggregateException.
          Task.GetAwaiter().GetResult();
        }
      }
    }

    /// <summary>
    ///   Creates a new instance of the <see cref="RequestBase{TRequest, TReply}.AsyncResult" /> class.
    /// </summary>
    ///
    /// <param name="request">
    ///   The request or procedure proxy to execute asynchronously.
    /// </param>
    /// <param name="reply">
    ///   The result of this call.
    /// </param>
    /// <param name="exception">
    ///   Optional the request caused an exception on client side or <see langword="null" />.
    /// </param>
    internal AsyncResult(TRequest request, TReply? reply, Exception? exception) : base(request)
    {
      Request = request;

      this.reply = reply;
      // A result built with an exception reports a faulted task from the start, so awaiting it or
      // reading Reply surfaces that exception.
      Task = (exception == null) ? Task.CompletedTask : Task.FromException(exception);
    }

    /// <inheritdoc />
    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual string Id => null;

    /// <summary>
    /// Marks the request as started, awaits the dispatcher, validates the reply, and always marks
    /// it executed and finished, even on failure or cancellation.
    /// </summary>
    private async Task ExecuteRequest()
    {
      AsyncRequestStarted();

      try
      {
        // ConfigureAwait(false) keeps the continuation off any captured context, so a caller that
        // blocks on Reply from a UI or request thread cannot deadlock this continuation.
        var reply = await ServiceRepository.Dispatcher.ExecuteFunction<TRequest, TReply>(Request, RequestCallingType.Async).Task.ConfigureAwait(false);
        this.reply = reply;

        // Validation runs after the reply is stored, so a reply that fails validation is still
        // held, but the task faults and Reply throws.
        DataContractValidator.Validate(this.reply);
      }
      catch (OperationCanceledException canceled)
      {
        // Cancellation is logged apart from other failures but still rethrown, so awaiters see the
        // task as canceled, not faulted.
        Logger.ErrorFormat(canceled, "ExecuteRequest - Canceled");

        throw;
      }
      catch (Exception exception)
      {
        Logger.ErrorFormat(exception, "ExecuteRequest");

        throw;
      }
      finally
      {
        // Set in finally so the flag is true on success, failure and cancellation alike.
        RequestExecuted = true;

        AsyncRequestFinished();
      }
    }

    #endregion Constructors

    #region Public Properties

    /// <summary>
    ///   Gets the request.
    /// </summary>
    public TRequest Request { get; }

    /// <summary>
    ///   Gets the dynamically loaded result of all executed requests which result is executed as well.
    /// </summary>
    ///
    /// <exception cref="ServiceException">
    ///   Thrown if the asynchronous work was not executed and therefore cannot be awaited.
    /// </exception>
    public virtual TReply Reply
    {
      // Order matters: a stored failure is rethrown before any wait, and Finish blocks only while
      // the task is still running.
      get
      {
        TryThrowException();

        if (!IsCompleted)
        {
          Finish();
        }

        // The null-forgiving operator is used because a completed task without an exception means
        // the reply was assigned, though that reply may itself be default.
        return reply!;
      }
    }

    #endregion Public Properties

    #region Public Methods

    /// <inheritdoc />
    [EditorBrowsable(EditorBrowsableState.Never)]
    [SuppressMessage("Design", "CA1024:Use properties where appropriate")]
    public AsyncResult GetAwaiter() => this;

    /// <summary>
    /// The explicit interface members pass through to the typed members, so callers that only know
    /// the interface behave the same.
    /// </summary>
    IAsyncRequestResult IAsyncRequestResult.GetAwaiter() => this;

    /// <inheritdoc />
    [EditorBrowsable(EditorBrowsableState.Never)]
    [SuppressMessage("Design", "CA1024:Use properties where appropriate")]
    public TReply? GetResult() => Reply;

    object? IAsyncRequestResult.GetResult() => Reply;

    /// <summary>
    ///   Configures whether the continuation is marshalled back to the captured context.
    /// </summary>
    ///
    /// <param name="continueOnCapturedContext">
    ///   <see langword="true" /> to continue on the captured context, otherwise <see langword="false" />.
    /// </param>
    ///
    /// <returns>
    ///   This instance.
    /// </returns>
    public AsyncResult ConfigureAwait(bool continueOnCapturedContext)
    {
      ConfigureAwaitCore(continueOnCapturedContext);

      return this;
    }

    IAsyncRequestResult IAsyncRequestResult.ConfigureAwait(bool continueOnCapturedContext) => ConfigureAwait(continueOnCapturedContext);

    /// <inheritdoc cref="AsyncRequestResult.CanWait" />
    public override bool CanWait => true;

    object? IAsyncRequestResult.Reply => Reply;

    #endregion Public Methods
  }

  /// <summary>
  ///   Wrapper for asynchronously starting message queue requests.
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 9.0</para>
  /// </remarks>
  private sealed class MessageQueueResult : AsyncResult
  {
    #region Constructors

    /// <summary>
    /// Holds the queue identifier returned by the dispatcher; it is the only handle to a queued
    /// request because no reply is ever delivered here.
    /// </summary>
    private readonly string requestId;

    /// <summary>
    ///   Creates a new instance of the <see cref="RequestBase{TRequest,TReply}.MessageQueueResult" /> class.
    /// </summary>
    ///
    /// <param name="request">
    ///   The reply returning request.
    /// </param>
    ///
    /// <remarks>
    ///   <para>C# 9.0</para>
    /// </remarks>
    internal MessageQueueResult(TRequest request) : base(request, default, null)
    {
      // The call is started without awaiting its task: the queue result only records the request
      // id and never waits for completion.
      var calling = ServiceRepository.Dispatcher.ExecuteFunction<TRequest, TReply>(request, RequestCallingType.Async);
      requestId = calling.RequestId;
    }

    /// <inheritdoc />
    public override string Id => requestId ?? base.Id;

    #endregion Constructors

    #region Public Methods

    /// <summary>
    ///   Throws an exception each time because the request is queued and this result is not able to dynamically resolve the msq content.
    /// </summary>
    [SuppressMessage("Reliability", "KR1041:Add base method call")]
    public sealed override void Finish() => throw new ActionNotSupportedException(ComponentErrors.MessageQueueRequestsDoNotSupportFinish);

    /// <summary>
    /// Overrides the base getter so reading Reply throws at once rather than blocking on a task
    /// that never carries a reply.
    /// </summary>
    public sealed override TReply Reply => throw new ActionNotSupportedException(ComponentErrors.MessageQueueRequestsDoNotSupportReplies);

    /// <summary>
    ///   Throws an exception each time because the request is queued and this result cannot be awaited.
    /// </summary>
    public sealed override bool WaitFor(TimeSpan timeout) => throw new ActionNotSupportedException(ComponentErrors.MessageQueueRequestsDoNotSupportWaitFor);

    /// <inheritdoc />
    public sealed override bool CanWait => false;

    #endregion Public Methods
  }

  #endregion Nested Types

  #region Private Properties

  /// <summary>
  /// Evaluated on every call; the dispatcher decides per concrete request type whether it goes to a
  /// queue.
  /// </summary>
  private bool IsMessageQueueRequest => ServiceRepository.Dispatcher.IsMessageQueueRequest(GetType());

  #endregion Private Properties

  #region Public Methods

  /// <summary>
  ///   Executes this request synchronously and returns the reply.
  /// </summary>
  ///
  /// <returns>
  ///   The reply to this request.
  ///
  /// <para>C# 10.0</para>
  /// </returns>
  public TReply ExecuteSync()
  {
    // The cast holds by the generic constraint as long as each subclass passes itself as TRequest;
    // otherwise it throws InvalidCastException.
    var request = (TRequest)this;
    // Validation runs before dispatch so an invalid request throws locally and is never sent.
    DataContractValidator.Validate(request);

    // Blocks on the dispatcher's result; any failure surfaces as whatever Result throws.
    return ServiceRepository.Dispatcher.ExecuteFunction<TRequest, TReply>(request, RequestCallingType.Sync).Result;
  }

  /// <summary>
  ///   Executes this request asynchronously and returns the reply.
  /// </summary>
  ///
  /// <returns>
  ///   A wrapper for the asynchronous execution.
  /// </returns>
  ///
  /// <remarks>
  ///   <para>C# 10.0</para>
  /// </remarks>
  public AsyncResult ExecuteAsync()
  {
    var request = (TRequest)this;
    DataContractValidator.Validate(request);

    // Queued request types get a result that cannot wait; all others start executing at once
    // inside the AsyncResult constructor.
    return IsMessageQueueRequest ? new MessageQueueResult(request) : new AsyncResult(request);
  }

  #endregion Public Methods

  #region Private Methods

  /// <summary>
  /// The ValueTask is consumed once via Result, which is why the ValueTask usage warning is
  /// suppressed.
  /// </summary>
  [SuppressMessage("Microsoft.Reliability", "CA2012:UseValueTasksCorrectly")]
  [SuppressMessage("Design", "CA1033:Interface methods should be callable by child types")]
  object? IRequestBase.ExecuteLocal(bool shouldExecuteIntercepted)
  {
    var request = (TRequest)this;
    DataContractValidator.Validate(request);

    ValueTask<TReply> Core(RequestExecutionInfo executionInfo) => new ValueTask<TReply>(ExecuteLocalCore((TRequest)executionInfo.Request));

    // With interception the local servlet runs through the monitor, described as an inbound,
    // synchronous, local call; without it the servlet is called directly and the monitor is
    // bypassed.
    return shouldExecuteIntercepted ? ServiceMonitor.ExecuteIntercepted<TReply>(new RequestExecutionInfo(request, RequestCallingType.Sync, RequestExecutionDirection.Inbound, ServiceRepositoryEntryType.Local), Core).Result : ExecuteLocalCore(request);
  }

  /// <summary>
  /// The servlet is chosen per request instance, so one request type can map to different handlers.
  /// </summary>
  private static TReply ExecuteLocalCore(TRequest request) => ServletProvider<TRequest, TReply>.Instance.GetServlet(request).Execute(request);

  IAsyncRequestResult IRequestBase.ExecuteAsync() => ExecuteAsync();

  /// <inheritdoc />
  object? IRequestBase.ExecuteSync() => ExecuteSync();

  #endregion Private Methods
}

/// <summary>
///   Base class for all processable requests that do not return a result by reply.
/// </summary>
///
/// <typeparam name="TRequest">
///   The type of this request.
/// </typeparam>
///
/// <remarks>
///   <para>C# 10.0</para>
/// </remarks>
[DataContract(Namespace = "http://services.example/Messaging")]
public abstract class RequestBase<TRequest> : RequestBase, IRequestBase where TRequest : RequestBase<TRequest>
{
  #region Constructors

  /// <summary>
  ///   Creates a new instance of the <see cref="RequestBase{TRequest}" /> class.
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 10.0</para>
  /// </remarks>
  protected RequestBase()
  {
  }

  #endregion Constructors

  #region Public Methods

  /// <summary>
  ///   Executes this request synchronously.
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 10.0</para>
  /// </remarks>
  public void ExecuteSync()
  {
    var request = (TRequest)this;
    DataContractValidator.Validate(request);

    // Even the synchronous procedure path goes through a calling object; Finish blocks until it
    // completes and surfaces its failure.
    var dispatcher = ServiceRepository.Dispatcher.ExecuteProcedure(request, RequestCallingType.Sync);
    dispatcher.Finish();
  }

  /// <summary>
  ///   Executes this request asynchronously.
  /// </summary>
  ///
  /// <returns>
  ///   A wrapper for the asynchronous execution.
  /// </returns>
  ///
  /// <remarks>
  ///   <para>C# 10.0</para>
  /// </remarks>
  public AsyncResult ExecuteAsync()
  {
    var request = (TRequest)this;
    DataContractValidator.Validate(request);

    return IsMessageQueueRequest ? new MessageQueueResult(request) : new AsyncResult(request);
  }

  #endregion Public Methods

  #region Nested Types

  /// <summary>
  ///   Wrapper for asynchronously execute procedural requests.
  /// </summary>
  [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Dev: Das ist hier so beabsichtigt, um bei der Deklaration keine spitzen Klammern zu erzwingen!")]
  public class AsyncResult : AsyncRequestResult, IAsyncRequestResult, INotifyCompletion
  {
    #region Constructors

    /// <summary>
    ///   Creates a new instance of the <see cref="RequestBase{TRequest}.AsyncResult" /> class.
    /// </summary>
    ///
    /// <param name="request">
    ///   The request or procedure proxy to execute asynchronously.
    /// </param>
    internal AsyncResult(TRequest request) : base(request)
    {
      Request = request;
      // The same CanWait gate as the reply variant keeps the queue subclass from running the
      // request a second time through the dispatcher.
      if (CanWait)
      {
        Task = ExecuteRequest();

        if (Task.IsFaulted)
        {
          Task.GetAwaiter().GetResult();
        }
      }
    }

    /// <inheritdoc />
    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual string? Id => null;

    private async Task ExecuteRequest()
    {
      AsyncRequestStarted();

      try
      {
        // A procedure yields no value; only completion or an exception is observed.
        await ServiceRepository.Dispatcher.ExecuteProcedure<TRequest>(Request, RequestCallingType.Async).Task.ConfigureAwait(false);
      }
      catch (OperationCanceledException canceled)
      {
        Logger.ErrorFormat(canceled, "ExecuteRequest - Canceled");

        throw;
      }
      catch (Exception exception)
      {
        Logger.ErrorFormat(exception, "ExecuteRequest");

        throw;
      }
      finally
      {
        RequestExecuted = true;

        AsyncRequestFinished();
      }
    }

    /// <summary>
    ///   Gets the request.
    /// </summary>
    public TRequest Request { get; }
    #endregion Constructors

    #region Public Methods

    /// <inheritdoc />
    [EditorBrowsable(EditorBrowsableState.Never)]
    [SuppressMessage("Design", "CA1024:Use properties where appropriate")]
    public AsyncResult GetAwaiter() => this;

    IAsyncRequestResult IAsyncRequestResult.GetAwaiter() => this;

    /// <summary>
    ///   Configures whether the continuation is marshalled back to the captured context.
    /// </summary>
    ///
    /// <param name="continueOnCapturedContext">
    ///   <see langword="true" /> to continue on the captured context, otherwise <see langword="false" />.
    /// </param>
    ///
    /// <returns>
    ///   This instance.
    /// </returns>
    public AsyncResult ConfigureAwait(bool continueOnCapturedContext)
    {
      ConfigureAwaitCore(continueOnCapturedContext);

      return this;
    }

    IAsyncRequestResult IAsyncRequestResult.ConfigureAwait(bool continueOnCapturedContext) => ConfigureAwait(continueOnCapturedContext);

    /// <summary>
    /// Finishes the procedure.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void GetResult() => Finish();

    /// <summary>
    /// Procedures have no reply, so the untyped result is always null once Finish has returned.
    /// </summary>
    object? IAsyncRequestResult.GetResult()
    {
      Finish();

      return null;
    }

    /// <inheritdoc cref="AsyncRequestResult.CanWait" />
    public override bool CanWait => true;

    [SuppressMessage("Design", "CA1033:Interface methods should be callable by child types")]
    object? IAsyncRequestResult.Reply => ((IAsyncRequestResult) this).GetResult();

    #endregion Public Methods
  }

  /// <summary>
  ///   Wrapper for asynchronously starting message queue requests.
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 9.0</para>
  /// </remarks>
  private sealed class MessageQueueResult : AsyncResult
  {
    #region Constructors

    /// <summary>
    /// Holds the dispatcher's queue identifier; Id returns it, or the base value when it is null.
    /// </summary>
    private readonly string requestId;

    /// <summary>
    ///   Creates a new instance of the <see cref="RequestBase{TRequest}.MessageQueueResult" /> class.
    /// </summary>
    ///
    /// <param name="request">
    ///   The reply returning request.
    /// </param>
    ///
    /// <remarks>
    ///   <para>C# 9.0</para>
    /// </remarks>
    internal MessageQueueResult(TRequest request) : base(request)
    {
      // Queue dispatch starts without waiting; this instance only ever reports the request id.
      var calling = ServiceRepository.Dispatcher.ExecuteProcedure(request, RequestCallingType.Async);
      requestId = calling.RequestId;
    }

    /// <inheritdoc />
    public override string Id => requestId ?? base.Id;

    #endregion Constructors

    #region Public Methods


    /// <summary>
    ///   Throws an exception each time because the request is queued and this result is not able to dynamically resolve the queued content.
    /// </summary>
    [SuppressMessage("Reliability", "KR1041:Add base method call")]
    public sealed override void Finish() => throw new ActionNotSupportedException(ComponentErrors.MessageQueueRequestsDoNotSupportFinish);

    /// <summary>
    ///   Throws an exception each time because the request is queued and this result cannot be awaited.
    /// </summary>
    [SuppressMessage("Reliability", "KR1041:Add base method call")]
    public override bool WaitFor(TimeSpan timeout) => throw new ActionNotSupportedException(ComponentErrors.MessageQueueRequestsDoNotSupportWaitFor);

    /// <inheritdoc />
    public override bool CanWait => false;


    #endregion Public Methods
  }

  #endregion Nested Types

  #region Private Properties

  private bool IsMessageQueueRequest => ServiceRepository.Dispatcher.IsMessageQueueRequest(GetType());

  #endregion Private Properties

  #region Private Methods

  /// <summary>
  /// The ValueTask is consumed once via Result, which is why the ValueTask usage warning is
  /// suppressed.
  /// </summary>
  [SuppressMessage("Microsoft.Reliability", "CA2012:UseValueTasksCorrectly")]
  [SuppressMessage("Design", "CA1033:Interface methods should be callable by child types")]
  object? IRequestBase.ExecuteLocal(bool shouldExecuteIntercepted)
  {
    var request = (TRequest)this;

    DataContractValidator.Validate(request);

    ValueTask<VoidResult> Core(RequestExecutionInfo executionInfo)
    {
      ExecuteLocalCore((TRequest) executionInfo.Request);

      return new ValueTask<VoidResult>(VoidResult.Value);
    }

    var executionInfo = new RequestExecutionInfo(request, RequestCallingType.Sync, RequestExecutionDirection.Inbound, ServiceRepositoryEntryType.Local);
    // Both paths return VoidResult.Value, so callers get one non-null marker whether or not the
    // monitor intercepts.
    return shouldExecuteIntercepted ? ServiceMonitor.ExecuteIntercepted(executionInfo, Core).Result : ExecuteLocalCore(request);
  }

  private static VoidResult ExecuteLocalCore(TRequest request)
  {
    ServletProvider<TRequest>.Instance.GetServlet(request).Execute(request);

    return VoidResult.Value;
  }

  IAsyncRequestResult IRequestBase.ExecuteAsync() => ExecuteAsync();

  /// <summary>
  /// Returns the same marker as ExecuteLocal, so the untyped callers get one consistent value.
  /// </summary>
  object? IRequestBase.ExecuteSync()
  {
    ExecuteSync();

    return VoidResult.Value;
  }
  #endregion Private Methods
}

/// <summary>
///   Encapsulates the request's result.
/// </summary>
///
/// <typeparam name="TResult">
///  Type of the result of the server call.
/// </typeparam>
///
/// <remarks>
///   <para>C# 9.0</para>
/// </remarks>
[DataContract(Namespace = "http://services.example/Messaging")]
public sealed class ServiceReply<TResult> : ServiceReplyBase
{
  #region Fields

  /// <summary>
  /// EmitDefaultValue=false leaves a null list out of the wire format; after deserialization it can
  /// therefore be null, which Messages handles.
  /// </summary>
  [DataMember(Name = "Messages", EmitDefaultValue = false)]
  private List<ServiceReplyMessageDto> messages;

  #endregion Fields

  #region Public Properties

  /// <summary>
  ///   Gets or sets the result of the request
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 9.0</para>
  /// </remarks>
  [DataMember(EmitDefaultValue = false)]
  public TResult Result { get; set; }

  #endregion Public Properties

  #region Protected Properties

  /// <inheritdoc />
  protected override bool HasResult => !Equals(Result, default(TResult));

  #endregion Protected Properties

  #region Constructors

  /// <summary>
  ///   Serializer
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 9.0</para>
  /// </remarks>
  public ServiceReply()
  {
  }

  /// <summary>
  ///   Creates a new instance of the <see cref="ServiceReply{TResult}" /> class.
  /// </summary>
  ///
  /// <param name="result">
  ///   The result.
  /// </param>
  ///
  /// <remarks>
  ///   <para>C# 9.0</para>
  /// </remarks>
  public ServiceReply(TResult result) : this(result, Array.Empty<ServiceReplyMessageDto>())
  {
  }

  /// <summary>
  ///   Creates a new instance of the <see cref="ServiceReply{TResult}" /> class.
  /// </summary>
  ///
  /// <param name="result">
  ///   The result.
  /// </param>
  /// <param name="messages">
  ///   The messages.
  /// </param>
  ///
  /// <remarks>
  ///   <para>C# 9.0</para>
  /// </remarks>
  public ServiceReply(TResult result, params ServiceReplyMessageDto[] messages)
  {
    Result = result;
    // Null or empty arrays add nothing, so the list stays unallocated and is not serialized.
    if (!messages.IsNullOrEmpty())
      Messages.Add(messages);
  }

  /// <summary>
  ///   Creates a new instance of the <see cref="ServiceReply{TResult}" /> class.
  /// </summary>
  ///
  /// <param name="result">
  ///   The result.
  /// </param>
  /// <param name="messages">
  ///   The messages.
  /// </param>
  ///
  /// <remarks>
  ///   <para>C# 9.0</para>
  /// </remarks>
  public ServiceReply(TResult result, IEnumerable<ServiceReplyMessageDto> messages)
  {
    // Unlike the array overload, a null sequence here throws rather than being ignored.
    if (messages == null)
      throw new ArgumentNullException(nameof(messages));

    Result = result;
    Messages.Add(messages);
  }

  /// <summary>
  ///   Creates a new instance of the <see cref="ServiceReply{TResult}" /> class.
  /// </summary>
  ///
  /// <param name="messages">
  ///   The messages.
  /// </param>
  ///
  /// <remarks>
  ///   <para>C# 9.0</para>
  /// </remarks>
  public ServiceReply(IEnumerable<ServiceReplyMessageDto> messages)
  {
    if (messages == null)
      throw new ArgumentNullException(nameof(messages));

    Result = default;
    Messages.Add(messages);
  }

  #endregion Constructors

  #region Public Properties

  /// <summary>
  ///   The messages
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 9.0</para>
  /// </remarks>
  public IList<ServiceReplyMessageDto> Messages => messages ?? (messages = new());

  /// <summary>
  ///   Returns <see langword="true" /> if any error(s) are contained otherwise <see langword="false" />.
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 9.0</para>
  /// </remarks>
  public bool HasErrors => messages?.Any(message => message.MessageType == ServiceReplyMessageType.Error) == true;

  /// <summary>
  ///   Indicates if an error with <paramref name="code"/> was added.
  /// </summary>
  ///
  /// <param name="code">The error code to look for.</param>
  public bool HasError(string code) => messages?.Any(message => message.MessageType == ServiceReplyMessageType.Error && message.Code == code) == true;

  #endregion Public Properties

  #region Public Methods

  /// <summary>
  ///   <para>C# 9.0</para>
  /// </summary>
  public void AddError(string code) => AddError(code, Array.Empty<string>());

  /// <summary>
  ///   <para>C# 9.0</para>
  /// </summary>
  public void AddError(string code, params string[] parameters) => Messages.Add(new(ServiceReplyMessageType.Error, code, parameters));

  #endregion Public Methods
}

/// <summary>
///   Encapsulates the request's result.
/// </summary>
///
/// <remarks>
///   <para>C# 10.0</para>
/// </remarks>
[DataContract(Namespace = "http://services.example/Messaging")]
public sealed class ServiceReply : ServiceReplyBase
{
  #region Protected Properties

  /// <inheritdoc />
  protected override bool HasResult => false;

  #endregion Protected Properties

  #region Constructors

  /// <summary>
  ///   Serializer
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 7.2</para>
  /// </remarks>
  public ServiceReply()
  {
  }

  #endregion Constructors
}

/// <summary>
///   Base class of result after calling server.
/// </summary>
///
/// <remarks>
///   <para>C# 9.0</para>
/// </remarks>
[DataContract(Namespace = "http://services.example/Messaging")]
public abstract class ServiceReplyBase
{
  #region Fields

  /// <summary>
  /// Nullable so "never set" differs from an explicit false; a null field is omitted on the wire
  /// and the receiver falls back to HasResult.
  /// </summary>
  [DataMember(Name = "WasSuccessful", EmitDefaultValue = false)]
  private bool? wasSuccessful;

  #endregion Fields

  #region Constructors
  #endregion Constructors

  #region Public Properties

  /// <summary>
  ///   Get or set a message representing the result.
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 7.0</para>
  /// </remarks>
  [DataMember(EmitDefaultValue = false)]
  public string? ResultMessage { get; set; }

  /// <summary>
  ///   Get or set the result as a boolean.
  /// <para>
  ///   If this property was not set explicitly, the value of this property is based
  ///   on the value of the <see cref="HasResult"/> property.
  /// </para>
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 7.0</para>
  /// </remarks>
  [SuppressMessage("Jaltalia", "KR1019:PropertiesOfDataContractsShouldBeDataMembers", Justification="Dev: privates Feld 'wasSuccessful' wird serialisiert")]
  public bool WasSuccessful
  {
    // Without an explicit value, success falls back to HasResult: e.g. a ServiceReply<int> with
    // Result 0 reports false, and one with Result 5 reports true.
    get => wasSuccessful ?? HasResult;
    set => wasSuccessful = value;
  }

  /// <summary>
  ///   In derives types indicates if the corresponding property is set or not.
  /// </summary>
  /// <remarks>
  ///   <para>C# 7.0</para>
  /// </remarks>
  protected abstract bool HasResult { get; }

  #endregion Public Properties
}

/// <summary>
///   The DTO for indicating information about the request's result to the client.
/// </summary>
///
/// <remarks>
///   <para>C# 7.0</para>
/// </remarks>
[DataContract(Namespace = "http://services.example/Messaging")]
public sealed class ServiceReplyMessageDto
{
  /// <summary>
  ///   Creates a new instance of the <see cref="ServiceReplyMessageDto" /> class.
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 9.0</para>
  /// </remarks>
  public ServiceReplyMessageDto(ServiceReplyMessageType type, string code) : this(type, code, Enumerable.Empty<string>())
  {
  }

  /// <summary>
  ///   Creates a new instance of the <see cref="ServiceReplyMessageDto" /> class.
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 9.0</para>
  /// </remarks>
  public ServiceReplyMessageDto(ServiceReplyMessageType type, string code, IEnumerable<string> parameters)
  {
    MessageType = type;
    Code = code;

    // An incoming IList is kept as the same instance rather than copied; any other sequence is
    // materialized once. A null sequence throws here.
    Parameters = parameters as IList<string> ?? parameters.ToList();
  }

  /// <summary>
  ///   Gets the message code
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 6.0</para>
  /// </remarks>
  [DataMember(IsRequired = true)]
  public string Code { get; private set; }

  /// <summary>
  ///   Gets the optional message parameters.
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 6.0</para>
  /// </remarks>
  [DataMember(IsRequired = true)]
  public IEnumerable<string> Parameters { get; private set; }

  /// <summary>
  ///   Gets a value indicating the type of this message.
  /// </summary>
  ///
  /// <remarks>
  ///   <para>C# 6.0</para>
  /// </remarks>
  [DataMember(IsRequired = true)]
  public ServiceReplyMessageType? MessageType { get; private set; }
}
