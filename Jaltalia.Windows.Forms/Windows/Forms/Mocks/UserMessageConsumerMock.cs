/*
 * Test consumer that keeps the list passed to Initialize; ShowMessages records the call and runs a
 * provider pass at once instead of waiting for idle.
 */
using System;
using System.ComponentModel;
using Jaltalia.Windows.Forms.Message;

namespace Jaltalia.Windows.Forms.Mocks;

public sealed class UserMessageConsumerMock : IUserMessageConsumer
{
    public void Initialize(BindingList<UserMessage> messages)
    {
        // A null list throws ArgumentNullException; until this runs, Messages is null.
        Messages = messages ?? throw new ArgumentNullException(nameof(messages));
    }

    public void ShowMessages()
    {
        ShowMessagesWasCalled = true;

        UserMessageProvider.SimulateApplicationIdle();
    }

    public BindingList<UserMessage> Messages { get; private set; } = null!;

    public bool ShowMessagesWasCalled { get; set; }
}
