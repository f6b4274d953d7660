namespace Jaltalia.Runtime.InteropServices.Internal
{
    /// <summary>
    /// Wrapper-Klasse für <see cref="ISyncInvokerCommand" />
    /// </summary>
    internal sealed class SyncInvokerCommandWrapper:System.IDisposable
    {
        /// <summary>
        /// Only the name is kept; disposing removes the command from whatever instance is current
        /// at that moment.
        /// </summary>
        private readonly string commandName;

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="SyncInvokerCommandWrapper"/>-Klasse.
        /// </summary>
        /// <param name="commandName">Name des Kommandos</param>
        internal SyncInvokerCommandWrapper(string commandName)
        {
            this.commandName = commandName;
        }

        /// <summary>
        /// Freigabe der Ressourcen
        /// </summary>
        public void Dispose()
        {
            SyncInvokerObject.Instance.UnregisterCommand(commandName);
        }

    }
}
