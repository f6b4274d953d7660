/*
 * Chain interceptor that checks HTTP permission on incoming web-service requests and calls
 * SetApiKey on outgoing web-service requests with a Web binding. Both Execute and ExecuteAsync run
 * HandlePermission first, then call the next interceptor or, at the end of the chain, executeCore
 * itself. A failed check throws before any later interceptor or the request runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Authentication;
using System.Threading.Tasks;

using Jaltalia.Messaging.Internal;

namespace Jaltalia.Messaging
{
	public sealed partial class HttpPermissionInterceptor : IServiceInterceptor
	{
		#region Constructors

		public HttpPermissionInterceptor(IServiceInterceptor? nextInterceptor, IHttpPermissionValidator validator)
		{
			this.nextInterceptor = nextInterceptor;
			this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
		}

		#endregion

		#region Private fields

		private readonly IServiceInterceptor? nextInterceptor;
		private readonly IHttpPermissionValidator validator;

		#endregion

		#region IServiceInterceptor Members

		[SuppressMessage("Reliability", "CA2012:Use ValueTasks correctly", Justification = "im synchronen Fall ist sichergestellt, dass ValueTask.Result verfügbar ist")]
		TReply IServiceInterceptor.Execute<TReply>(
			RequestExecutionInfo executionInfo,
			Func<RequestExecutionInfo, ValueTask<TReply>> executeCore)
		{
			HandlePermission(executionInfo);

			if (nextInterceptor == null)
			{
				// At the end of the chain the synchronous path reads the ValueTask's Result
				// directly.
				return executeCore(executionInfo).Result;
			}

			return nextInterceptor.Execute(executionInfo, executeCore);
		}

		ValueTask<TReply> IServiceInterceptor.ExecuteAsync<TReply>(
			RequestExecutionInfo executionInfo,
			Func<RequestExecutionInfo, ValueTask<TReply>> executeCore)
		{
			HandlePermission(executionInfo);

			if (nextInterceptor == null)
			{
				return executeCore(executionInfo);
			}

			return nextInterceptor.ExecuteAsync(executionInfo, executeCore);
		}

		private void HandlePermission(RequestExecutionInfo executionInfo)
		{
			switch (executionInfo.Direction)
			{
				case RequestExecutionDirection.Inbound:
					if (executionInfo.ExecutionType == ServiceRepositoryEntryType.WebService)
					{
						// Only inbound requests whose local address uses HTTPS are checked; plain
						// HTTP or a null LocalAddress skips the check.
						if (executionInfo.LocalAddress?.Uri.Scheme == Uri.UriSchemeHttps)
						{
							CheckPermission(executionInfo);
						}
					}
					break;

				case RequestExecutionDirection.Outbound:
					if (executionInfo.ExecutionType == ServiceRepositoryEntryType.WebService)
					{
						if (executionInfo.RepositoryEntry is WebServiceRepositoryEntryDto webServiceEntry)
						{
							switch (webServiceEntry.BindingType)
							{
								// Other binding types do nothing, as do outbound entries that are
								// not WebServiceRepositoryEntryDto.
								case BindingType.Web:
									SetApiKey(executionInfo);
									break;
							}
						}
					}
					break;
			}
		}

		private void CheckPermission(RequestExecutionInfo executionInfo)
		{
			// The validator gets the request type's full name plus the application name and API
			// key from the metadata; false aborts with InvalidCredentialException.
			if (!validator.Validate(executionInfo.Request.GetType().FullName!, executionInfo.Metadata.ApplicationName, executionInfo.Metadata.ApiKey))
			{
				throw new InvalidCredentialException(ComponentErrors.NoHttpPermission);
			}
		}

		#endregion
	}
}
