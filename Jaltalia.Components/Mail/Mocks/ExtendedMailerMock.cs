namespace Jaltalia.Mail.Mocks;

/// <summary>
/// Fake mailer for unit testing purposes.
/// </summary>
public sealed class ExtendedMailerMock : ExtendedMailerBase
{
    /// <summary>
    /// Has the fake mailer been used at all.
    /// </summary>
    public static bool SendWasCalled { get; private set; }

    /// <summary>
    /// Last body text sent.
    /// </summary>
    public static string LastBody { get; private set; }

    /// <summary>
    /// Reset static properties.
    /// </summary>
    public static void Reset()
    {
        // These values are static and shared by all instances, so tests must call Reset between
        // cases to avoid seeing results from earlier tests.
        SendWasCalled = false;
        LastBody = null;
    }

    /// <inheritdoc/>
    public override void Send()
    {
        SendWasCalled = true;
        LastBody = Body;
    }
}
