/*
 * Runs a named key exchange: Start takes the session and a key exchange init message, Finish ends
 * it, and the Create methods build client and server ciphers and hashes.
 */
using System;
using System.Security.Cryptography;

using Renci.SshNet.Common;
using Renci.SshNet.Messages.Transport;
using Renci.SshNet.Security.Cryptography;

namespace Renci.SshNet.Security;

internal interface IKeyExchange : IDisposable
{
    /// <summary>
    /// Occurs when host key is received.
    /// </summary>
    event EventHandler<HostKeyEventArgs> HostKeyReceived;

    string Name { get; }

    byte[] ExchangeHash { get; }

    void Start(Session session, KeyExchangeInitMessage message);

    void Finish();

    Cipher CreateClientCipher();

    Cipher CreateServerCipher();

    HashAlgorithm CreateServerHash();

    HashAlgorithm CreateClientHash();
}
