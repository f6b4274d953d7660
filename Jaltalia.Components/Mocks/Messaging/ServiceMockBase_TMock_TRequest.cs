/*
 * Base for service mocks in which each concrete TMock keeps one shared default instance. Static
 * members read and change that instance's state: the received requests, the exceptions to throw,
 * and whether the mock accepts requests. Execute records the request, runs ExecuteCore for derived
 * behavior, then throws the next queued exception if there is one. Tests call Initialize to reset
 * the state and enable the mock, and Cleanup to reset it again.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

using Jaltalia.Messaging;
using Jaltalia.Messaging.Internal;


namespace Jaltalia.Mocks.Messaging
{
	/// <remarks>This class is abstract since it is only useful when inherited.</remarks>
	[SuppressMessage("Style", "KR1014:Service classes must end with 'Service'")]
	[SuppressMessage("Style", "KR1011:Services should not have instance-fields")]
	[SuppressMessage("Design", "CA1000:Do not declare static members on generic types")]
	public abstract class ServiceMockBase<TMock, TRequest> : ServiceMockBase, IServlet<TRequest>
		where TMock : ServiceMockBase<TMock, TRequest>
		where TRequest : RequestBase<TRequest>
	{
		#region Private fields

		private ConcurrentQueue<TRequest> executedRequests;

		#endregion

		#region Constructors

		/// <summary>
		/// A static field of a generic type exists once per closed type, so each mock subclass has
		/// its own default instance.
		/// </summary>
		private static readonly TMock defaultInstance = CreateDefaultInstance<TMock>();

		internal override void InitializeDefaultInstance()
		{
			base.InitializeDefaultInstance();

			executedRequests = new ConcurrentQueue<TRequest>();
		}

		protected ServiceMockBase()
		{
		}

		#endregion

		#region Static properties

		/// <summary>Enthält die empfangenen Anforderungen.</summary>
		public static ConcurrentQueue<TRequest> ExecutedRequests => defaultInstance.executedRequests;

		/// <summary>Enthält die letzte empfangene Anforderung.</summary>
		public static TRequest? LastRequest
		{
			get
			{
				// Reads the last element from an array snapshot of the queue; an empty queue gives
				// null.
				return ExecutedRequests.ToArray().LastOrDefault();
			}
		}

		public static bool IsEnabled
		{
			get
			{
				return defaultInstance.IsEnabledCore;
			}
			set
			{
				defaultInstance.IsEnabledCore = value;
			}
		}

		/// <summary>Enthält die Ausnahmen, die nach der Ausführung geworfen werden.</summary>
		public static ConcurrentQueue<Exception> ExceptionsToThrow => defaultInstance.ExceptionsToThrowCore;

		#endregion

		#region Public methods

		public static void Cleanup()
		{
			defaultInstance.CleanupCore();
		}

		public static void Initialize()
		{
			defaultInstance.CleanupCore();

			IsEnabled = true;
		}

		protected override void CleanupCore()
		{
			base.CleanupCore();

			// The queue is replaced rather than cleared, so a reference taken earlier from
			// ExecutedRequests keeps the old requests.
			executedRequests = new ConcurrentQueue<TRequest>();
		}

		#endregion

		#region IServlet<TRequest> Members

		public virtual ServletResponsibility CanHandle(TRequest request)
		{
			// A disabled mock declines the request instead of handling it.
			if (!IsEnabled)
			{
				return ServletResponsibility.IsNotResponsible;
			}

			return ServletResponsibility.IsMockObject;
		}

		public void Execute(TRequest request)
		{
			ExecutedRequests.Enqueue(request);

			ExecuteCore(request);

			// The exception is thrown only after the request was recorded and ExecuteCore ran;
			// each call consumes at most one queued exception.
			if (ExceptionsToThrow.TryDequeue(out var exception))
			{
				throw exception;
			}
		}

		[Annotations.MayOmitBaseMethodCall]
		protected virtual void ExecuteCore(TRequest request)
		{
		}

		#endregion
	}
}
