/*
 * Repository provider for tests that asks the fallback provider first. For message queue request
 * types that lookup misses, it returns a mock entry bound to the configured database name and
 * records the request. Tests read MessageQueueRequests or LastMessageQueueRequest, and
 * execution-type validation does nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Jaltalia.Messaging.Internal;

namespace Jaltalia.Mocks.Messaging
{
	[SuppressMessage("Style", "KR1012:Classes should be sealed.")]
	public class ServiceRepositoryProviderMock : FallbackServiceRepositoryProvider, IExecutionContextValidator
	{
		#region Constructors

		/// <summary>
		/// Chains with null, so mock message queue entries then carry a null database name.
		/// </summary>
		public ServiceRepositoryProviderMock() :
			this(null)
		{
		}

		public ConcurrentQueue<IRequestBase> MessageQueueRequests { get; } =
			new ConcurrentQueue<IRequestBase>();

		public ServiceRepositoryProviderMock(string messageQueueDatabaseName)
		{
			this.messageQueueDatabaseName = messageQueueDatabaseName;
		}

		#endregion

		#region Public properties

		public IRequestBase? LastMessageQueueRequest => MessageQueueRequests.ToArray().LastOrDefault();

		#endregion

		#region Private fields

		private readonly string messageQueueDatabaseName;

		#endregion

		#region FallbackServiceRepositoryProvider Members

		public override bool TryGetEntry(IRequestBase request, [MaybeNullWhen(false), NotNullWhen(true)] out IServiceRepositoryEntry? entry)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			if (base.TryGetEntry(request, out entry))
			{
				return true;
			}

			if (IsMessageQueueRequest(request.GetType()))
			{
				entry = new MessageQueueRepositoryEntryMock(request.GetType(), messageQueueDatabaseName);

				// The request is recorded during the lookup itself, so every TryGetEntry call for
				// it adds it again, even for the same request object.
				MessageQueueRequests.Enqueue(request);

				return true;
			}

			return false;
		}

		#endregion

		#region IExecutionContextValidator Members

		void IExecutionContextValidator.ValidateExecutionType<TRequest>(
			ServiceRepositoryEntryType executionType,
			RequestCallingType callingType)
		{
		}

		#endregion
	}
}
