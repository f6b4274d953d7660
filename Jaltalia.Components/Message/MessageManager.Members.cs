namespace Jaltalia.Message;

public static partial class MessageManager
{
    /// <summary>
    /// The provider set by Initialize.
    /// </summary>
    /// <exception cref="InvalidOperationException">The message provider has not been initialized.</exception>
    private static MessageProviderBase MessageProvider
        => messageProvider ?? throw new InvalidOperationException("The message provider has not been initialized.");
}
