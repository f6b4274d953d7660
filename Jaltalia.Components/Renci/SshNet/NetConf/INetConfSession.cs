/*
 * Subsystem session that exchanges XML RPC documents and exposes server and client capabilities.
 */
using System;
using System.Xml;

namespace Renci.SshNet.NetConf;

internal interface INetConfSession : ISubsystemSession, IDisposable
{
    XmlDocument ServerCapabilities { get; }

    XmlDocument ClientCapabilities { get; }

    XmlDocument SendReceiveRpc(XmlDocument rpc, bool automaticMessageIdHandling);
}
