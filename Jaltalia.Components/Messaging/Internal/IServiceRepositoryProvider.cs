/*
 * Looks up repository entries for requests and tells whether a request type goes through the
 * message queue. It also builds request tables per database and resolves session tokens, both a
 * default one and one per request.
 */
using Jaltalia.ServiceModel;
using System.Diagnostics.CodeAnalysis;
using System.Data;

namespace Jaltalia.Messaging.Internal;

public interface IServiceRepositoryProvider
{
	bool IsMessageQueueRequest( System.Type requestType );
	/// <summary>
	/// The nullability attributes promise that entry is non-null exactly when TryGetEntry returns
	/// true.
	/// </summary>
	bool TryGetEntry( IRequestBase request, [MaybeNullWhen( false )][NotNullWhen( true )] out IServiceRepositoryEntry? entry );
	DataTable CreateRequestTable( string databaseName );
	WcfSessionToken DefaultSessionToken { get; }
	WcfSessionToken GetSessionToken( IRequestBase request );
}
