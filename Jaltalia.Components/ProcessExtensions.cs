using Jaltalia.Internal;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Jaltalia
{
    /// <summary>
    /// Provides a set of extension methods for <see cref="Process"/>.
    /// </summary>
    public static class ProcessExtensions
    {
        /// <summary>
        /// Instructs the Process component to wait indefinitely for the associated
        /// process to exit or for the specified <paramref name="cancellationToken"/> is canceled.
        /// </summary>
        /// <param name="process">An instance of <see cref="Process"/> to wait.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A task that represents the asynchronous wait operation.</returns>
        public static Task WaitForExitAsync(this Process process, CancellationToken cancellationToken = default)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            // Continuations run asynchronously, so awaiting code does not run inside the Exited
            // event thread.
            TaskCompletionSource<object?> taskCompletionSource = new(TaskCreationOptions.RunContinuationsAsynchronously);
            // Exited fires only when EnableRaisingEvents is set. A process that has already exited
            // before this point may never raise it, so HasExited is checked after the handler is attached.
            process.EnableRaisingEvents = true;
            process.Exited += (sender, args) => taskCompletionSource.TrySetResult(null);
            if (process.HasExited)
            {
                _ = taskCompletionSource.TrySetResult(null);
            }

            // Registration is skipped for a token that can never cancel. The registration is
            // disposed once the task completes, so it does not live as long as the token.
            if (cancellationToken != default)
            {
                var registration = cancellationToken.Register(() => taskCompletionSource.TrySetCanceled());
                _ = taskCompletionSource.Task.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);
            }

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Gets the process which launched current process.
        /// </summary>
        /// <param name="process">An instance of <see cref="Process"/> to get the parent process.</param>
        /// <param name="parentProcess">When the method returns, contains an instance of <see cref="Process" /> that contains parent information.</param>
        /// <returns><see langword="true"/> if parent process information is loaded successfully; otherwise, <see langword="false"/>.</returns>
        public static bool TryGetParent(this Process process, [MaybeNullWhen(false), NotNullWhen(true)] out Process? parentProcess)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            // The Toolhelp snapshot API exists only on Windows, so other platforms report no
            // parent.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                parentProcess = null;
                return false;
            }

            uint pid = (uint)process.Id;
            parentProcess = null;
            IntPtr snapshotPtr = NativeMethods.CreateToolhelp32Snapshot(NativeMethods.SnapshotFlags.Process, pid);
            try
            {
                // A value of -1 is INVALID_HANDLE_VALUE, the failure result of
                // CreateToolhelp32Snapshot.
                if (snapshotPtr == new IntPtr(-1))
                {
                    return false;
                }

                // dwSize must be set before Process32First, or the call fails.
                NativeMethods.PROCESSENTRY32 processEntry = new()
                {
                    dwSize = (uint)Marshal.SizeOf<NativeMethods.PROCESSENTRY32>()
                };

                if (NativeMethods.Process32First(snapshotPtr, ref processEntry))
                {
                    do
                    {
                        if (processEntry.th32ProcessID == pid)
                        {
                            try
                            {
                                // The parent may have exited or its id may have been reused;
                                // GetProcessById throws ArgumentException when no process has that
                                // id.
                                parentProcess = Process.GetProcessById((int)processEntry.th32ParentProcessID);
                                return true;
                            }
                            catch (ArgumentException)
                            {
                                return false;
                            }
                        }
                    }
                    while (NativeMethods.Process32Next(snapshotPtr, ref processEntry));
                }

                return false;
            }
            finally
            {
                // The handle is closed on every path, including the invalid-handle return.
                _ = NativeMethods.CloseHandle(snapshotPtr);
            }
        }

        /// <summary>
        /// Executes the specified <paramref name="process"/> in the foreground.
        /// </summary>
        /// <param name="process">An instance of <see cref="Process"/> to be executed in the foreground.</param>
        public static void BringToForeground(this Process process)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            // A minimized window is restored first, because bringing it forward alone would leave
            // it minimized.
            if (NativeMethods.IsIconic(process.MainWindowHandle))
            {
                _ = NativeMethods.ShowWindow(process.MainWindowHandle, NativeMethods.ShowWindowFlag.Restore);
            }

            _ = NativeMethods.SetForegroundWindow(process.MainWindowHandle);
        }
    }
}
