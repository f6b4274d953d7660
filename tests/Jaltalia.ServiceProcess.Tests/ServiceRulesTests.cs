/*
 * Covers the rules every JaltaliaServiceBase keeps: how names derive from the program folder, how
 * worker errors are mailed, and how waits and stopping behave. WorkingService fails once on start
 * and mails that error through the mock mailer. It can then ignore stopping for a set time, and
 * after that it releases one round each time its wait ends. The constructor re-initializes the
 * shared static factory and clears the mock's recorded state before every test. Tests run one at a
 * time because that state is shared.
 */
using Jaltalia.Data.Interfaces;
using Jaltalia.Mail.Mocks;
using Xunit;

// The services share the static mailer factory of JaltaliaServiceBase.Initialize.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jaltalia.ServiceProcess.Tests
{
    public sealed class WorkingService : JaltaliaServiceBase<TestServiceConfigurationSection>
    {
        /// <summary>
        /// An auto-reset event lets each Set end exactly one wait, then resets itself.
        /// </summary>
        internal readonly AutoResetEvent Continuation = new AutoResetEvent(false);
        /// <summary>
        /// Counts finished rounds so the test can wait for each one separately.
        /// </summary>
        internal readonly SemaphoreSlim Rounds = new SemaphoreSlim(0);
        /// <summary>
        /// Zero by default, so the worker enters its loop at once.
        /// </summary>
        internal TimeSpan IgnoreStopFor;

        /// <summary>
        /// Every extra stop time the base class asks for is collected in the test's list, so tests
        /// can check how many requests there were and how large each was.
        /// </summary>
        public WorkingService(List<TimeSpan> additionalTimeRequests) : base(additionalTimeRequests.Add)
        {
        }

        protected override void ExecuteCore()
        {
            try
            {
                throw new InvalidOperationException("import failed");
            }
            catch (InvalidOperationException exception)
            {
                // The body is expected to start with the details "file a.csv" and to contain the
                // exception message.
                SendErrorMail(exception, "Import", "file a.csv");
            }

            // Sleeping does not look at Terminating, so the worker outlives StopCore by this span
            // and the stop has to wait for it.
            Thread.Sleep(IgnoreStopFor);
            while (!Terminating)
            {
                Rounds.Release();
                // With an infinite timeout, only the continuation event or a stop can end this
                // wait.
                Wait(Timeout.Infinite, Continuation);
            }
        }
    }

    public class ServiceRulesTests
    {
        private readonly List<TimeSpan> additionalTimeRequests = new List<TimeSpan>();

        public ServiceRulesTests()
        {
            JaltaliaServiceBase.Initialize(() => SystemKind.Test, () => new ExtendedMailerMock());
            // Clears SendWasCalled and LastBody left over from earlier tests.
            ExtendedMailerMock.Reset();
        }

        [Fact]
        public void NamesTakeTheTrailingDigitsOfTheProgramFolderAsId()
        {
            // The tests run from bin/<configuration>/net48.
            var settings = TestServiceConfigurationSection.Settings;
            // 48 is taken from the trailing digits of the net48 output folder.
            Assert.Equal(48, settings.Id);
            Assert.Equal(("TestService48", "Test service 48", "Polls for the tests"), (settings.ServiceName, settings.DisplayName, settings.Description));
        }

        [Fact]
        public void ErrorsAreMailedAndWaitEndsOnContinuationOrStop()
        {
            using (var service = new WorkingService(additionalTimeRequests))
            {
                service.StartCore();
                // The first round starts only after the error mail was sent, so the mail
                // assertions below cannot race it.
                Assert.True(service.Rounds.Wait(TimeSpan.FromSeconds(10)));
                Assert.True(ExtendedMailerMock.SendWasCalled);
                Assert.StartsWith("file a.csv", ExtendedMailerMock.LastBody, StringComparison.Ordinal);
                Assert.Contains("import failed", ExtendedMailerMock.LastBody, StringComparison.Ordinal);

                // An infinite wait returns when its continuation is set ...
                service.Continuation.Set();
                Assert.True(service.Rounds.Wait(TimeSpan.FromSeconds(10)));

                // ... and when the service stops, without asking for more time.
                service.StopCore();
                // The worker is idle in Wait when the stop comes, so it ends at once and no extra
                // time is requested.
                Assert.Empty(additionalTimeRequests);
                // No round follows the stop, so the semaphore stays at zero.
                Assert.False(service.Rounds.Wait(TimeSpan.FromMilliseconds(200)));
            }
        }

        [Fact]
        public void StopAsksForMoreTimeStepByStepWhileTheWorkerRuns()
        {
            using (var service = new WorkingService(additionalTimeRequests) { IgnoreStopFor = TimeSpan.FromSeconds(2.5) })
            {
                service.StartCore();
                service.StopCore();

                // stopWaitStep is 1 second in App.config.
                Assert.InRange(additionalTimeRequests.Count, 1, 3);
                Assert.All(additionalTimeRequests, time => Assert.Equal(TimeSpan.FromSeconds(1), time));
            }
        }
    }
}
