/*
 * Outcome one authentication attempt reports: full success, partial success or failure.
 */
namespace Renci.SshNet;

internal enum AuthenticationResult
{
    Success = 0,
    PartialSuccess = 1,
    Failure = 2
}
