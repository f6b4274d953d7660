namespace Jaltalia.Messaging;

/// <summary>
/// Defines the service contract of Servlets that can be used as Http Permission Validators.
/// </summary>
public interface IHttpPermissionValidator
{
	/// <summary>
	/// Called during WCF authorization via Http or NetTcp.
	/// </summary>
	bool Validate( string requestName, string applicationName, string apiKey );
	/// <summary>
	/// Looks up the API key for a request name.
	/// </summary>
	string GetApiKey( string requestName );
}
