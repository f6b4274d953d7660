using System;

namespace Jaltalia.Security
{
    /// <summary> Contains information about an user. </summary>
    public class UserInformation : IEquatable<UserInformation>
    {
        /// <summary>
        /// Initializes a new instance of <see cref="UserInformation"/> with the specified user principal name and display/full name.
        /// </summary>
        /// <param name="userId">
        /// A <see cref="long"/> value that indicates the unique ID of the user.
        /// </param>
        /// <param name="userName">
        /// A <see cref="string"/> object that contains the name of the user (without the host name if available).
        /// </param>
        /// <param name="userFullName">
        /// A <see cref="string"/> object that contains the full name of the user.
        /// </param>
        /// <param name="userPrincipalName">
        /// A <see cref="string"/> object that contains the user principal name of the user.
        /// </param>
        /// <param name="emailAddress">
        /// A <see cref="string"/> object that contains the email address of the user.
        /// </param>
        /// <remarks>
        /// <para>
        /// <see cref="UserInformation.UserPrincipalNameWithHost"/> is <paramref name="userPrincipalName"/> followed by <c>"@"</c> and the name of the local computer.
        /// </para>
        /// <para>
        /// Email attribute is only for convienence as <paramref name="userPrincipalName">user principal name</paramref> is not regards as an e-mail address.
        /// </para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="userName"/> is <see langword="null"/> or empty.
        /// 
        /// Or
        /// 
        /// <paramref name="userFullName"/> is <see langword="null"/> or empty.
        /// 
        /// Or
        /// 
        /// <paramref name="userPrincipalName"/> is <see langword="null"/> or empty.
        /// </exception>
        public UserInformation(long userId, string userName, string userFullName, string userPrincipalName, string emailAddress)
        {
            // Email is optional and a null value is stored as empty, unlike the three names, which
            // must be non-empty.
            if (userName.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(userName)); }
            if (userFullName.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(userFullName)); }
            if (userPrincipalName.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(userPrincipalName)); }
            this.UserId = userId;
            this.UserName = userName;
            this.UserFullName = userFullName;
            this.UserPrincipalName = userPrincipalName;
            // Derived from the local machine name when the object is built. For example, "user" on
            // machine "HOST01" gives "user@HOST01". Objects with otherwise equal data built on
            // different machines therefore compare unequal.
            this.UserPrincipalNameWithHost = userPrincipalName + "@" + Environment.MachineName;
            // Storing null as empty makes a null email and an empty email compare and hash the
            // same.
            this.EmailAddress = emailAddress ?? String.Empty;
        }
        /// <summary> A <see cref="long"/> value that indicates the unique ID of the user. </summary>
        public long UserId { get; }
        /// <summary> A <see cref="string"/> value that indicates the name of the user. </summary>
        public string UserName { get; }
        /// <summary> A <see cref="string"/> value that indicates the full name of the user. </summary>
        public string UserFullName { get; }
        /// <summary>
        /// A <see cref="string"/> value that indicates the user principal name of the user.
        /// </summary>
        public virtual string UserPrincipalName { get; }
        /// <summary>
        /// A <see cref="string"/> value that indicates the user principal name of the user followed by the name of the local computer.
        /// </summary>
        public virtual string UserPrincipalNameWithHost { get; }
        /// <summary> A <see cref="string"/> value that indicates the email address of the user. </summary>
        public string EmailAddress { get; }
        /// <summary> Creates and returns <see cref="string"/> that represents the current <see cref="UserInformation"/>. </summary>
        /// <returns> <see cref="string"/> that represents the current <see cref="UserInformation"/>. </returns>
        public sealed override String ToString() => this.UserPrincipalName;
        /// <summary> Serves as a hash function for this <see cref="UserInformation"/> object. </summary>
        public sealed override int GetHashCode() => this.UserId.GetHashCode()
            ^ this.UserName.GetHashCode(StringComparison.Ordinal)
            ^ this.UserFullName.GetHashCode(StringComparison.Ordinal)
            ^ this.UserPrincipalName.GetHashCode(StringComparison.Ordinal)
            ^ this.UserPrincipalNameWithHost.GetHashCode(StringComparison.Ordinal)
            ^ (this.EmailAddress ?? String.Empty).GetHashCode(StringComparison.Ordinal);
        /// <summary> Tests whether this <see cref="UserInformation"/> object is considered equal to another. </summary>
        /// <param name="obj">
        /// The <see cref="Object"/> to compare with this <see cref="UserInformation"/> object.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the objects are considered equal; otherwise <see langword="false"/>.
        /// </returns>
        public sealed override bool Equals(object obj) => this.Equals(obj as UserInformation);
        /// <summary>Tests whether this <see cref="UserInformation"/> object is considered equal to another.</summary>        
        /// <param name="other">A <see cref="UserInformation"/> object to compare to this object.</param>
        /// <returns><see langword="true"/> if the objects are considered equal, <see langword="false"/> if they are not.</returns>
        public bool Equals(UserInformation other)
        {
            // No == operator is defined on this class, so these comparisons are by reference and
            // cannot recurse into Equals.
            if (other == null) { return false; }
            if (other == this) { return true; }
            // Uses the same fields as GetHashCode, with ordinal string comparison, so equal
            // objects hash alike. Because Equals(object) casts with as, a derived instance can
            // equal a base instance that holds the same values.
            return this.UserId == other.UserId
                && this.UserName == other.UserName
                && this.UserFullName == other.UserFullName
                && this.UserPrincipalName == other.UserPrincipalName
                && this.UserPrincipalNameWithHost == other.UserPrincipalNameWithHost
                && this.EmailAddress == other.EmailAddress;
        }
        /// <summary>
        /// Gets the part of the supplied user principal name that precedes the first <c>"@"</c>.
        /// </summary>
        /// <param name="userPrincipalName">
        /// The user principal name that identifies the user.
        /// </param>
        /// <returns>
        /// The part of <paramref name="userPrincipalName"/> before the first <c>"@"</c>, or <paramref name="userPrincipalName"/>
        /// itself when it is <see langword="null"/>, white space or contains no <c>"@"</c>.
        /// </returns>
        public static string GetUserNameFromPrincipalName(string userPrincipalName)
        {
            if (userPrincipalName.IsNullOrWhiteSpace()) { return userPrincipalName; }
            int atIndex = userPrincipalName.IndexOf("@", StringComparison.Ordinal);
            if (atIndex < 0) { return userPrincipalName; }
            return userPrincipalName.Substring(0, atIndex);
        }
    }
}
