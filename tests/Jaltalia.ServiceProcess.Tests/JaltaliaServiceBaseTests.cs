/*
 * Tests a minimal polling service and the command-line helpers around it. StartService first sets
 * the static system-kind and mailer factories through JaltaliaServiceBase.Initialize, then builds
 * and starts a TestService and blocks until its worker has finished one round. With that in place,
 * the tests check three things: polling ends once the service stops, error-mail subjects carry the
 * test-system hint only on test systems, and no error mail is built without an exception or when
 * mailing is switched off. ServiceExtensionsTests checks how arguments become a service action,
 * credentials and installer parameters without starting a service.
 */
using Jaltalia.Data.Interfaces;
using Jaltalia.Mail;
using Xunit;

namespace Jaltalia.ServiceProcess.Tests
{
    public sealed class TestServiceConfigurationSection : JaltaliaWindowsServiceConfigurationSectionBase<TestServiceConfigurationSection>
    {
    }

    /// <summary>
    /// The worker loops until Terminating is set. Each round counts itself, signals Polled and
    /// waits PollingInterval; passing null to Wait means no continuation event can end that wait
    /// early.
    /// </summary>
    public sealed class TestService : JaltaliaServiceBase<TestServiceConfigurationSection>
    {
        /// <summary>
        /// A manual-reset event stays set after the first round, so StartService only learns that
        /// polling has begun, not how often it ran.
        /// </summary>
        internal readonly ManualResetEvent Polled = new ManualResetEvent(false);
        /// <summary>
        /// The worker thread writes this counter while the test thread reads it, so it is only
        /// changed through Interlocked.
        /// </summary>
        internal int PollCount;

        /// <summary>
        /// The base callback receives each request for more stop time; this service discards them.
        /// </summary>
        public TestService() : base(_ => { })
        {
        }

        protected override void ExecuteCore()
        {
            while (!Terminating)
            {
                Interlocked.Increment(ref PollCount);
                Polled.Set();
                Wait(PollingInterval, null);
            }
        }
    }

    /// <summary>
    /// Keeps every value set on it, while Send and Dispose do nothing, so error mails are only
    /// built and can be inspected.
    /// </summary>
    public sealed class RecordingMailer : IExtendedMailer
    {
        public string From { get; set; }
        public string ReplyTo { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public ICollection<string> AttachmentFilenames { get; } = new List<string>();
        public string FirstAttachmentFilename { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public void Send() { }
        public void Dispose() { }
    }

    public class JaltaliaServiceBaseTests
    {
        private static TestService StartService(SystemKind systemKind)
        {
            // The factories are static and shared by all services, so each start sets the system
            // kind it needs before the service is created.
            JaltaliaServiceBase.Initialize(() => systemKind, () => new RecordingMailer());
            var service = new TestService();
            service.StartCore();
            // Up to ten seconds for the first round; a timeout means the worker never ran.
            Assert.True(service.Polled.WaitOne(TimeSpan.FromSeconds(10)));
            return service;
        }

        [Fact]
        public void ServicePollsUntilStopped()
        {
            using (var service = StartService(SystemKind.Test))
            {
                service.StopCore();
                // Reads the count after StopCore; if it is unchanged 1.5 seconds later, no further
                // round ran after the stop.
                var count = service.PollCount;
                Thread.Sleep(1500);
                Assert.Equal(count, service.PollCount);
                // The name starts with the class name; the digits appended after it come from the
                // program folder.
                Assert.StartsWith("TestService", service.ServiceName, StringComparison.Ordinal);
            }
        }

        [Theory]
        [InlineData(SystemKind.Test, true)]
        [InlineData(SystemKind.Live, false)]
        public void ErrorMailSubjectMarksTestSystems(SystemKind systemKind, bool hasHint)
        {
            using (var service = StartService(systemKind))
            {
                // The mail is only created here, and the service is stopped before its properties
                // are checked.
                Assert.True(service.TryCreateErrorMail(new InvalidOperationException("broken"), "Import", "details", out var mail));
                service.StopCore();

                // Only a test system puts TestSystemHint at the very start of the subject.
                Assert.Equal(hasHint, mail.Subject.StartsWith(JaltaliaServiceBaseResources.TestSystemHint, StringComparison.Ordinal));
                // The subject ends with the formatted ErrorMailSubject (machine name, service
                // name, exception type name), followed by " - " and the context passed in.
                Assert.EndsWith(JaltaliaServiceBaseResources.ErrorMailSubject.FormatWith(Environment.MachineName, service.ServiceName, nameof(InvalidOperationException)) + " - Import", mail.Subject);
                Assert.Equal("admin@example.test", mail.To);
                // The details text comes first in the body.
                Assert.StartsWith("details", mail.Body);
            }
        }

        [Fact]
        public void NoErrorMailWhenTurnedOffOrWithoutException()
        {
            using (var service = StartService(SystemKind.Test))
            {
                // A null exception gives false even when mailing is on.
                Assert.False(service.TryCreateErrorMail(null, "Import", "details", out _));
                service.SendErrorMails = false;
                // With SendErrorMails off, even a real exception yields no mail.
                Assert.False(service.TryCreateErrorMail(new InvalidOperationException(), "Import", "details", out _));
                service.StopCore();
            }
        }
    }

    public class ServiceExtensionsTests
    {
        [Theory]
        [InlineData(new[] { "-install" }, ServiceAction.Install)]
        [InlineData(new[] { "x", "/UNINSTALL" }, ServiceAction.Uninstall)]
        [InlineData(new[] { "-other", "-executeDirect" }, ServiceAction.ExecuteDirect)]
        [InlineData(new[] { "install" }, ServiceAction.Run)]
        public void ServiceActionComesFromTheCommandLine(string[] args, ServiceAction expected)
        {
            // The result is stored in the static ServiceAction rather than returned, so it is read
            // after the call. These cases show that flags match regardless of case, may start with
            // '-' or '/', and may appear at any position. A word with no prefix, such as
            // "install", leaves the action at Run.
            ServiceExtensions.DetermineServiceAction(args);
            Assert.Equal(expected, ServiceExtensions.ServiceAction);
        }

        [Fact]
        public void ServiceCredentialsNeedUserAndPassword()
        {
            // Credentials arrive as NAME=value arguments with upper-case keys.
            Assert.True(ServiceExtensions.TryGetServiceCredentials(new[] { "USERNAME=svc", "PASSWORD=pw" }, out var user, out var password));
            Assert.Equal(("svc", "pw"), (user, password));
            // A password without a user name gives false rather than an exception.
            Assert.False(ServiceExtensions.TryGetServiceCredentials(new[] { "PASSWORD=pw" }, out _, out _));
            // An argument without '=' throws instead of returning false.
            Assert.Throws<InvalidOperationException>(() => ServiceExtensions.TryGetServiceCredentials(new[] { "USERNAME" }, out _, out _));
        }

        [Fact]
        public void AddParametersTurnsSlashesIntoDashesAndLogsToConsole()
        {
            // A leading '/' becomes '-', other arguments pass through unchanged, and
            // -LogToConsole=true is appended at the end.
            Assert.Equal(new[] { "-install", "x", "-LogToConsole=true" }, JaltaliaServiceInstallerBase<TestServiceConfigurationSection>.AddParameters(new[] { "/install", "x" }));
        }
    }
}
