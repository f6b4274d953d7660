namespace Jaltalia.Security.Internal
{
    /// <summary>
    /// Represents the login information entered by the user.
    /// </summary>
    public sealed class LogonInformation
    {
        /// <summary>
        /// Gets a <see cref="LogonInformation"/> object that represents canceled login.
        /// </summary>
        public static LogonInformation Canceled { get; } = new LogonInformation(committed: false, domain: string.Empty, userName: string.Empty, password: string.Empty);

        /// <summary>
        /// Gets a <see cref="bool"/> value that represents a value indicating whether or not login has been committed.
        /// </summary>
        public bool Committed { get; }
        /// <summary>
        /// Gets a <see cref="string"/> object that contains the domain information entered by the user.
        /// </summary>
        /// <remarks>
        /// The domain is necessary in order to login the user with Microsoft Windows authorisation.
        /// Anyway, this property might return <see langword="null"/> when the feature is not available.
        /// </remarks>
        public string Domain { get; }
        /// <summary>
        /// Gets a <see cref="string"/> object that contains the user name entered by the user.
        /// </summary>
        public string UserName { get; }
        /// <summary>
        /// Gets a <see cref="string"/> object that contains the user password entered by the user.
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// Initializes a new implementation of the <see cref="LogonInformation"/> class.
        /// </summary>
        /// <param name="committed">Value indicating whether or not login has been committed.</param>
        /// <param name="domain">Domain information entered by the user.</param>
        /// <param name="userName">User name entered by the user.</param>
        /// <param name="password">User password entered by the user.</param>
        public LogonInformation(bool committed, string domain, string userName, string password)
        {
            // Values are stored without checks, so Domain can be null if a caller passes null.
            // Canceled is the only instance created here, with Committed false and empty strings.
            this.Committed = committed;
            this.Domain = domain;
            this.UserName = userName;
            this.Password = password;
        }
    }
}
