namespace Jaltalia.Security.Internal
{
    /// <summary>
    /// Logon types of the Win32 LogonUser function (LOGON32_LOGON_*).
    /// </summary>
    public enum LogonType
    {
        Interactive = 2,
        Network = 3,
        Batch = 4,
        Service = 5,
        Unlock = 7,
        NetworkCleartext = 8,
        NewCredentials = 9,
    }
}
