/*
 * Collects user message factories and turns their output into one shared message list for a
 * consumer. Factories arrive through ShowMessage or through ValidationEvent subscribers, and go
 * into a set. On each Application.Idle pass, throttled by an interval timer, every factory is
 * asked for messages. Factories that return none are dropped, and the merged messages are
 * synchronized into the list the consumer received. Initialize must run first: it hands the list
 * to the consumer, subscribes to validation events and records the thread whose factories are
 * accepted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jaltalia.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Jaltalia.Message;
using Jaltalia.Diagnostics;
using Jaltalia.Events;
using Jaltalia.Collections.Concurrent;
using Jaltalia.PersistenceFramework;
using Jaltalia.PersistenceFramework.Validation;
using JetBrains.Annotations;
using Jaltalia.Windows.Forms.Message.Internal;

namespace Jaltalia.Windows.Forms.Message;

public static class UserMessageProvider
{
    /// <summary>
    /// One list instance for the whole process, given to the consumer in Initialize; it is cleared
    /// and synchronized but never replaced, so the consumer's reference stays current.
    /// </summary>
    private static readonly SortableBindingList<UserMessage>                       messages        = new();
    /// <summary>
    /// Throttles idle processing: a pass returns early until this reports elapsed, and restarts it
    /// when it finishes.
    /// </summary>
    private static readonly IntervalTimer                                          idleTime        = new(100);
    /// <summary>
    /// Factories remain here across passes until a pass finds they produce no messages.
    /// </summary>
    private static readonly ConcurrentHashSet<IUserMessageFactory>                 messageFactories = new();
    [CanBeNull]
    private static          IUserMessageConsumer?                                  consumer;
    [CanBeNull]
    private static          SubscriptionToken?                                     validationToken;
    /// <summary>
    /// Set in Initialize; AddFactory ignores calls from any other thread unless a unit test is
    /// running.
    /// </summary>
    private static          int                                                    mainThreadId;

    /// <summary>
    /// Wird ausgelöst wenn auf eine Zeile im Meldungsfenster doppelgeklickt wird
    /// </summary>
    [Description("Wird ausgelöst wenn auf eine Zeile im Meldungsfenster doppelgeklickt wird")]
    public static event EventHandler<UserMessageEventArgs>? DoubleClicked;

    public static void Initialize(IUserMessageConsumer consumer)
    {
        // Re-initializing starts from empty collections; this happens before the consumer null
        // check below.
        messageFactories.Clear();

        messages.Clear();

        // The calling thread becomes the only thread from which factories are accepted outside
        // unit tests.
        mainThreadId = Environment.CurrentManagedThreadId;

        UserMessageProvider.consumer = consumer ?? throw new ArgumentNullException(nameof(consumer));

        // The consumer gets the live list, which later passes update in place.
        consumer.Initialize(messages);

        // Validation events feed factories into AddFactory; the token is kept so Cleanup can
        // unsubscribe.
        validationToken = EventAggregator.Instance.GetEvent<ValidationEvent>().Subscribe((Action<IUserMessageFactory>?)AddFactory);

        FrameworkConfig.ThrowSilentAggregateExceptionOnCommit = true;

        // Each idle notification of the message loop triggers a throttled processing pass.
        Application.Idle += ProcessAllValidationResults;
    }

    /// <summary>
    /// Deinitializes this UserMessageProvider.
    /// </summary>
    /// <remarks>
    /// This is only used for tests.
    /// </remarks>
    public static void Cleanup()
    {
        // Undoes Initialize's hooks; the consumer is disposed only if it implements IDisposable.
        Application.Idle -= ProcessAllValidationResults;

        validationToken?.Dispose();

        (consumer as IDisposable)?.Dispose();
    }

    ///<summary>Zeigt diese Meldung an.</summary>
    public static void ShowMessage(string messageSource, string message, TimeSpan lifetime, MessageKind messageKind = MessageKind.None)
    {
        // Plain text is wrapped as a factory so it follows the same path as validation results.
        ShowMessage(new UserMessageWrapper(messageSource, message, lifetime, messageKind));
    }

    public static void ShowMessage(IUserMessageFactory messageFactory)
    {
        // Throws InvalidOperationException when Initialize has not run; the discard exists only to
        // force the check.
        _ = consumer ?? throw new InvalidOperationException(JaltaliaErrors.MethodNotCalled.FormatWith("UserMessageProvider.Initialize"));

        // The factory is only queued here; its messages reach the list on the next processing
        // pass.
        AddFactory(messageFactory);

        consumer.ShowMessages();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static void FireDoubleClicked(UserMessage message)
    {
        // The sender is null because the event is static.
        DoubleClicked?.Invoke(null, new(message));
    }

    private static void AddFactory(IUserMessageFactory factory)
    {
        // Factories from other threads are dropped without error.
        if(Environment.CurrentManagedThreadId != mainThreadId && !EnvironmentHelper.IsUnitTestRunning)
        {
            return;
        }

        messageFactories.TryAdd(factory);
    }

    private static void ProcessAllValidationResults(object? sender = null, EventArgs? args = null)
    {
        if(messageFactories.Count == 0 || !idleTime.IsElapsed)
        {
            return;
        }

        // CreateMessages is called once per factory per pass, and its result is reused for both
        // removal and merging.
        IList<(IUserMessageFactory factory, List<UserMessage> messages)> factories = (from factory in messageFactories
                                                                                       select (factory, messages: factory.CreateMessages().ToList())).ToList();

        // A factory with no messages is removed, so it must be added again to contribute later.
        foreach((IUserMessageFactory factory, _) in factories.Where(factory => factory.messages.Count == 0))
        {
            _ = messageFactories.TryRemove(factory);
        }

        // Distinct merges equal messages from different factories: if two factories both yield
        // message M, the list gets M once.
        IList<UserMessage> allMessages = (from factory in factories
                                         from message in factory.messages
                                         select message).Distinct().ToList();

        // The current sort state is passed along so synchronizing keeps the list's ordering mode.
        messages.SynchronizeWith(allMessages, messages.IsSorted);

        // Restarting here means the next pass waits a full interval after this one.
        idleTime.Start();
    }

    internal static void SimulateApplicationIdle()
    {
        // Runs a pass directly instead of waiting for Application.Idle, stopping the throttle
        // timer first.
        idleTime.Stop();

        ProcessAllValidationResults();
    }
}
