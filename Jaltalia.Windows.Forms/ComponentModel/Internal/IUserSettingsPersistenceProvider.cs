namespace Jaltalia.ComponentModel.Internal
{
    /// <summary>
    /// Represents the vital functions of a user settings persistence provider
    /// </summary>
    public interface IUserSettingsPersistenceProvider
    {
        /// <summary>
        /// Sets a value to the persistence layer
        /// </summary>
        void SetValue(string key, byte[] value);

        /// <summary>
        /// Gets a Value from the persistence layer
        /// </summary>
        byte[] GetValue(string key);

        /// <summary>
        /// Clears all values from the persistence layer
        /// </summary>
        void ClearAllSettings(bool disablePersistenceUntilRestart);

        /// <summary>
        /// Clears a value from the persistence layer
        /// </summary>
        void ClearValue(string key);
    }
}
