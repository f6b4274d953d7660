/*
 * Disposable logon dialog: ShowDialog returns a LogonInformation, and ShowException displays an
 * exception.
 */
using System;

namespace Jaltalia.Security.Internal
{
    public interface ILogonDialog : IDisposable
    {
        LogonInformation ShowDialog();
        void ShowException(Exception exception);
    }
}
