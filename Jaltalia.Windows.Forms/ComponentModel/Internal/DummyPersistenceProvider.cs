using System;

namespace Jaltalia.ComponentModel.Internal
{
    /// <summary>
    /// Dummy-Implementierung für <see cref="IUserSettingsPersistenceProvider"/>, die nichts macht.
    /// </summary>
    public sealed class DummyPersistenceProvider : IUserSettingsPersistenceProvider
    {
        /// <summary>
        /// setzt einen Wert mit dem angegebenen Namen
        /// </summary>
        /// <param name="key">Name</param>
        /// <param name="value">Wert</param>
        public void SetValue(string key, byte[] value)
        {
        }

        /// <summary>
        /// gibt einen Wert mit dem angegebenen Namen zurück
        /// </summary>
        /// <param name="key">Name</param>
        /// <returns>immer ein leeres Array</returns>
        public byte[] GetValue(string key) => Array.Empty<byte>();

        /// <summary>
        /// löscht alle Benutzereinstellungen
        /// </summary>
        /// <param name="disablePersistenceUntilRestart">gibt an, ob das persistieren von Einstellungen bis zum erneuten Start deaktiviert werden soll</param>
        public void ClearAllSettings(bool disablePersistenceUntilRestart)
        {
        }

        /// <summary>
        /// löscht alle Benutzereinstellungen zu einer Form (eigentlich wird in den persistierten Bereich geschaut umd alle Werte zu löschen, die mit <paramref name="key"/> beginnen)
        /// </summary>
        /// <param name="key">Anfang der Namen der zu löschenden Werte</param>
        public void ClearValue(string key)
        {
        }
    }
}
