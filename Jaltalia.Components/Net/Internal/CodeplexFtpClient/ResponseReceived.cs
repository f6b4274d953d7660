namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// Event handler for response events.
/// </summary>
/// <param name="status">Response status.</param>
/// <param name="response">Raw response.</param>
internal delegate void ResponseReceived(string status, string response);
