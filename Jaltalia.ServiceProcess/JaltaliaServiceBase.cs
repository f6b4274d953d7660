/*
 * Holds process-wide delegates that supply the current system kind and create mailers. Initialize
 * must set them before a derived service reads SystemKind or builds error mails; until then both
 * members throw an InvalidOperationException naming Initialize.
 */
using System;
using System.ServiceProcess;
using Jaltalia.Data.Interfaces;
using Jaltalia.Mail;

// ReSharper disable once CheckNamespace
namespace Jaltalia.ServiceProcess
{
    public abstract class JaltaliaServiceBase : ServiceBase
    {
        internal static SystemKind SystemKind => (getSystemKind ?? throw NotInitialized()).Invoke();

        // ReSharper disable once InconsistentNaming
        private static Func<SystemKind> getSystemKind;

        // ReSharper disable once InconsistentNaming
        private static Func<IExtendedMailer> createMailer;

        internal static IExtendedMailer CreateMailer()
        {
            return createMailer?.Invoke() ?? throw NotInitialized();
        }

        private static InvalidOperationException NotInitialized()
        {
            return new InvalidOperationException(JaltaliaErrors.MethodNotCalled.FormatWith($"{nameof(JaltaliaServiceBase)}.{nameof(Initialize)}"));
        }

        /// <summary>
        /// A later call replaces both delegates; passing null makes the matching member throw
        /// again.
        /// </summary>
        public static void Initialize(Func<SystemKind> getSystemKind, Func<IExtendedMailer> createMailer)
        {
            JaltaliaServiceBase.getSystemKind = getSystemKind;
            JaltaliaServiceBase.createMailer = createMailer;
        }
    }
}
