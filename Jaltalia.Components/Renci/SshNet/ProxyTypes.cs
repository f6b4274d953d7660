namespace Renci.SshNet
{
    /// <summary>
    /// Represents available proxy types.
    /// </summary>
    internal enum ProxyTypes
    {
        /// <summary>
        /// No proxy server.
        /// </summary>
        None,
        /// <summary>
        /// Socks v4 proxy server.
        /// </summary>
        Socks4,
        /// <summary>
        /// Socks v5 proxy server.
        /// </summary>
        Socks5,
        /// <summary>
        /// HTTP proxy server.
        /// </summary>
        Http
    }
}
