using System;
using Jaltalia.Diagnostics;
using Microsoft.Win32;

namespace Jaltalia.ComponentModel.Internal
{
    /// <summary>
    /// Stellt Schreib-/Lesemöglichkeiten in der Registry bereit.
    /// </summary>
    public sealed class RegistryPersistenceProvider : IUserSettingsPersistenceProvider
    {
        private const string CurrentUser = @"HKEY_CURRENT_USER\";
        private const string JaltaliaKey = @"Software\Jaltalia\";
        /// <summary>
        /// The application name is read once per process, and all values of one application share
        /// this single registry key.
        /// </summary>
        private readonly static string subKey = JaltaliaKey + EnvironmentHelper.ApplicationName;
        private readonly static string baseKey = CurrentUser + subKey;

        private bool isPersistenceDisabled;

        /// <summary>
        /// setzt einen Wert mit dem angegebenen Namen
        /// </summary>
        /// <param name="key">Name</param>
        /// <param name="value">Wert</param>
        public void SetValue(string key, byte[] value)
        {
            if (key.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(key));

            // Once persistence is disabled, writes are dropped until the process restarts; reads
            // still go to the registry.
            if (!isPersistenceDisabled)
                Registry.SetValue(baseKey, key, value ?? Array.Empty<byte>(), RegistryValueKind.Binary);
        }

        /// <summary>
        /// gibt einen Wert mit dem angegebenen Namen zurück
        /// </summary>
        /// <param name="key">Name</param>
        /// <returns>gefundener Wert oder wenn nicht vorhanden <c>null</c></returns>
        public byte[] GetValue(string key)
        {
            if (key.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(key));

            // Registry.GetValue returns null when the key or value is missing, which the caller
            // treats as "no settings".
            return (byte[]) Registry.GetValue(baseKey, key, null);
        }

        /// <summary>
        /// löscht alle Benutzereinstellungen
        /// </summary>
        /// <param name="disablePersistenceUntilRestart">gibt an, ob das persistieren von Einstellungen bis zum erneuten Start deaktiviert werden soll</param>
        public void ClearAllSettings(bool disablePersistenceUntilRestart)
        {
            // Deleting the whole application subtree also removes settings that were not written
            // through SetValue; a missing key is ignored.
            using (var key = Registry.CurrentUser.OpenSubKey(JaltaliaKey, true))
                key?.DeleteSubKeyTree(EnvironmentHelper.ApplicationName, false);

            if (disablePersistenceUntilRestart)
                isPersistenceDisabled = true;
        }

        /// <summary>
        /// löscht alle Benutzereinstellungen zu einer Form (eigentlich wird in den persistierten Bereich geschaut umd alle Werte zu löschen, die mit <paramref name="key"/> beginnen)
        /// </summary>
        /// <param name="key">Anfang der Namen der zu löschenden Werte</param>
        public void ClearValue(string key)
        {
            using (var registrykey = Registry.CurrentUser.OpenSubKey(subKey, true))
                if (registrykey != null)
                    foreach (string registryValueName in registrykey.GetValueNames())
                    {
                        // Matching by prefix and ignoring case clears a form's own value together
                        // with its subkeyed and user control values.
                        if (registryValueName.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                            registrykey.DeleteValue(registryValueName, false);
                    }
        }
    }
}
