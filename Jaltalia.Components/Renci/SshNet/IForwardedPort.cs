/*
 * Port handed to channel Open and Bind calls; exposes only a Closing event.
 */
using System;

namespace Renci.SshNet;

internal interface IForwardedPort
{
    event EventHandler Closing;
}
