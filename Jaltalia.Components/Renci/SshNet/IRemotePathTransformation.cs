/*
 * Converts one remote path string into a transformed path string.
 */
namespace Renci.SshNet;

internal interface IRemotePathTransformation
{
    string Transform(string path);
}
