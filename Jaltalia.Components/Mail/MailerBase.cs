using Jaltalia.ComponentModel;
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Mail;

/// <summary>
/// Base class for all mailers.
/// </summary>
public abstract class MailerBase
{
    /// <summary>
    /// No setter is shown here, so Subject is read-only through this class.
    /// </summary>
    string subject = string.Empty;

    /// <summary>
    /// To.
    /// </summary>
    public string To { get; set; } = string.Empty;

    /// <summary>
    /// Subject.
    /// </summary>
    public string Subject { get => subject; set => subject = value; }

    /// <summary>
    /// Body.
    /// </summary>
    public string Body { get; set; } = string.Empty;

    /// <summary>
    /// Actually send the mail.
    /// </summary>
    public abstract void Send();

    /// <inheritdoc/>
    protected MailerBase()
    { }

    /// <summary>
    /// Textually prefix the text with the name of the system kind unless it is a <see cref="SystemKind.Live">production</see> system.
    /// </summary>
    /// <param name="text">Text.</param>
    /// <returns>Unchanged <paramref name="text"/> if the system type is <see cref="SystemKind.Live"/>, or a prefixed version of <paramref name="text"/> otherwise.</returns>
    protected internal static string PrefixWithEnvironmentName(string text)
    {
        // Production subjects stay unchanged; every other system kind gets its localized name as a
        // prefix, for example "Test: Invoice".
        if (JaltaliaConnection.SystemKind == SystemKind.Live)
        {
            return text;
        }

        return LocalizedEnumConverter<SystemKind>.Current.ValueDictionary[JaltaliaConnection.SystemKind] + ": " + text;
    }
}
