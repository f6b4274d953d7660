/*
 * Runs a service's polling work on a background thread configured from a typed settings section,
 * and coordinates how that thread is stopped. The constructor reads intervals, stop timing and
 * error-mail settings from the section. OnStart starts a thread that calls ExecuteCore, which
 * subclasses override, pausing through Wait so that a stop request wakes them. OnStop sets
 * Terminating, signals the shared termination event and joins the thread in steps, asking the
 * service controller for more time between steps until the stop timeout elapses. Error mails use
 * the static system-kind and mailer delegates from the base class, so Initialize must have run
 * first.
 */
using System;
using System.Text;
using Jaltalia.Collections.Concurrent.Internal;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Mail;
using Jaltalia.Annotations;
using System.Threading;
using Jaltalia.Internal;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.ServiceProcess
{
    public abstract class JaltaliaServiceBase<TConfigSection> : JaltaliaServiceBase
        where TConfigSection : JaltaliaWindowsServiceConfigurationSectionBase<TConfigSection>, new()
    {
        /// <summary>
        /// Shared by StopInternal, which sets it, and Wait, which blocks on it. It starts
        /// unsignaled, so waits run their full length until a stop.
        /// </summary>
        private readonly ManualResetEvent terminationEvent = new ManualResetEvent(false);

        /// <summary>
        /// Once true, Wait returns at once, so a polling loop that checks this flag exits instead
        /// of sleeping again.
        /// </summary>
        protected bool Terminating { get; private set; }

        private readonly JaltaliaWindowsServiceConfigurationSectionBase<TConfigSection> settings;

        /// <summary>
        /// Milliseconds: the configured seconds times 1000, so 30 becomes 30000.
        /// </summary>
        protected int PollingInterval { get; }

        /// <summary>
        /// Milliseconds, converted from seconds the same way as PollingInterval.
        /// </summary>
        protected int FailureInterval { get; }

        /// <summary>
        /// Upper bound on how long StopInternal keeps joining the polling thread.
        /// </summary>
        private readonly TimeSpan stopTimeout;

        /// <summary>
        /// Length of each Join attempt, and of each extra-time request sent while the thread is
        /// still alive.
        /// </summary>
        private readonly TimeSpan stopWaitStep;

        /// <summary>
        /// Holds either the callback passed to the constructor or the wrapper around
        /// ServiceBase.RequestAdditionalTime.
        /// </summary>
        private readonly Action<TimeSpan> requestAdditionalTime;

        protected internal bool SendErrorMails { get; internal set; }

        protected string ErrorMailSender { get; }

        protected string ErrorMailReceiver { get; }

        protected JaltaliaLog Logger { get; }

        private Thread thread;
        /// <summary>
        /// Read once by the polling thread. When no thread runs it keeps its default value, which
        /// TryCreateErrorMail then compares against Live.
        /// </summary>
        private SystemKind systemKind;

        /// <summary>
        /// Any exception while reading the settings is logged against the concrete type and
        /// rethrown, so construction fails as a whole.
        /// </summary>
        protected JaltaliaServiceBase(Action<TimeSpan> requestAdditionalTime = null)
        {
            Logger = new JaltaliaLog(GetType());
            try
            {
                this.requestAdditionalTime = requestAdditionalTime ?? RequestAdditionalTime;
                settings = JaltaliaWindowsServiceConfigurationSectionBase<TConfigSection>.Settings;
                ServiceName = settings.ServiceName;
                PollingInterval = settings.PollingInterval * 1000;
                FailureInterval = settings.FailureInterval * 1000;
                stopTimeout = TimeSpan.FromSeconds(settings.StopTimeout);
                stopWaitStep = TimeSpan.FromSeconds(settings.StopWaitStep);
                SendErrorMails = settings.SendErrorMails;
                ErrorMailReceiver = settings.ErrorMailReceiver;
                ErrorMailSender = settings.ErrorMailSender;
            }
            catch (Exception exception)
            {
                Logger.Error("Error in JaltaliaServiceBase()", exception);
                throw;
            }
        }

        private void RequestAdditionalTime(TimeSpan time)
        {
            // Truncates to whole milliseconds, so 1.5 s becomes 1500.
            RequestAdditionalTime((int)time.TotalMilliseconds);
        }

        protected override void OnStart(string[] args)
        {
            base.OnStart(args);
            StartCore();
        }

        /// <summary>
        /// Starts Execute on a thread named Polling-Thread, unless a subclass returns false from
        /// ShouldRunInSeparateThread. In that case only the start is logged.
        /// </summary>
        internal void StartCore()
        {
            if (ShouldRunInSeparateThread)
            {
                thread = new Thread(Execute) { Name = "Polling-Thread" };
                thread.Start();
            }

            LogServiceAction("started");
        }

        protected override void OnStop()
        {
            base.OnStop();

            // The polling thread is joined first; only then are the shared worker pool and every
            // producer-consumer queue terminated process-wide.
            StopCore();

            PoolBoy.Terminate();
            ProducerConsumerQueueBase.TerminateAll();
        }

        internal protected void StopCore()
        {
            // Set before the event is signalled, so any Wait that starts after this point returns
            // immediately.
            Terminating = true;

            if (ShouldRunInSeparateThread)
            {
                StopInternal();
            }

            LogServiceAction("stopped");
        }

        protected virtual void StopInternal()
        {

            // Started here, so the timeout covers the whole join loop.
            var intervalTimer = new IntervalTimer(stopTimeout, true);

            terminationEvent.Set();
            if (thread != null)
            {
                // Each pass joins for one step and, while the thread lives and the timeout is not
                // reached, requests one more step. With a 30 s timeout and a 5 s step that is
                // about six joins. After the timeout the method returns even if the thread still
                // runs.
                while (!thread.Join(stopWaitStep) && !intervalTimer.IsElapsed)
                {
                    requestAdditionalTime(stopWaitStep);
                }
            }
        }

        protected virtual bool ShouldRunInSeparateThread => true;

        private void Execute()
        {
            try
            {
                // Throws InvalidOperationException when Initialize was not called. The exception
                // is logged and rethrown, which ends the thread.
                systemKind = SystemKind;
                ExecuteCore();
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                throw;
            }
        }

        /// <summary>
        /// Subclasses place their polling loop here; the base does nothing.
        /// </summary>
        [MayOmitBaseMethodCall]
        protected virtual void ExecuteCore()
        { }

        /// <summary>
        /// Without a continuation it blocks for up to the given milliseconds or until stop. With
        /// one, it waits with no time limit until either the termination event or the continuation
        /// is signalled.
        /// </summary>
        protected void Wait(int milliseconds, WaitHandle continuation)
        {
            if (Terminating)
            {
                return;
            }

            try
            {
                if (continuation == null)
                {
                    terminationEvent.WaitOne(milliseconds);
                }
                else
                {
                    WaitHandle.WaitAny(new[] { terminationEvent, continuation });
                }
            }
            catch (ObjectDisposedException exception)
            {
                // The event was closed by Dispose, so the service is treated as stopping.
                Logger.Info(nameof(Wait), exception);
				Terminating = true;
            }
        }

        protected void Wait(TimeSpan time, WaitHandle continuation)
        {
            Wait((int)time.TotalMilliseconds, continuation);
        }

        /// <summary>
        /// Any failure while building or sending is logged together with the original exception,
        /// subject and body, then swallowed, so reporting never throws into the caller.
        /// </summary>
        protected void SendErrorMail(Exception exception, string subject, string body)
        {
            try
            {
                if (TryCreateErrorMail(exception, subject, body, out var mailer))
                {
                    using (mailer)
                    {
                        mailer.Send();
                    }
                }
            }
            catch (Exception exception1)
            {
                Logger.Error($"Error in {nameof(SendErrorMail)}({exception}, {subject}, {body})", exception1);
            }
        }

        /// <summary>
        /// Returns false with no mail when error mails are off or the exception is null. The
        /// subject is an optional test-system hint, then a formatted line with machine, service and
        /// exception type, then " - " and the caller's subject. The body is the caller's body, a
        /// blank line, then the full exception text. The caller owns the mailer and must dispose
        /// it.
        /// </summary>
        internal bool TryCreateErrorMail(Exception exception, string subject, string body, [NotNullWhen(true), MaybeNullWhen(false)] out IExtendedMailer mail)
        {
            mail = null;

            if (!SendErrorMails)
            {
                return false;
            }

            if (exception == null)
            {
                return false;
            }

            var builder = new StringBuilder();
            if (systemKind != SystemKind.Live)
            {
                builder.Append(JaltaliaServiceBaseResources.TestSystemHint);
            }
            builder.Append(JaltaliaServiceBaseResources.ErrorMailSubject.FormatWith(Environment.MachineName, ServiceName, exception.GetType().Name));
            if (!subject.IsNullOrEmpty())
            {
                builder.Append(" - ").Append(subject);
            }
            subject = builder.ToString();
            // Clears the builder for reuse once the subject has been captured.
            builder.Length = 0;
            if (!body.IsNullOrEmpty())
            {
                builder.AppendLine(body).AppendLine();
            }
            builder.Append(exception.ToString(true));

            // Throws InvalidOperationException if Initialize registered no mailer factory.
            mail = CreateMailer();
            mail.From = ErrorMailSender;
            mail.To = ErrorMailReceiver;
            mail.To = ErrorMailReceiver;
            mail.Subject = subject;
            mail.Body = builder.ToString();

            return true;
        }

        private void LogServiceAction(string action)
        {
            Logger.DebugFormat("{0} {1}", ServiceName, action);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Closed only when disposing; a later Wait then hits ObjectDisposedException,
                // which is handled there.
                this.terminationEvent.Close();
            }
        }
    }
}
