/*
 * Disposable SFTP file reader; each Read call returns a byte array.
 */
using System;

namespace Renci.SshNet.Sftp;

internal interface ISftpFileReader : IDisposable
{
    byte[] Read();
}
