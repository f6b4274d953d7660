/*
 * Starts, restarts, probes and kills operating system processes. Execute and ExecuteAsync both get
 * an unstarted, configured Process from StartProcess and start it themselves: Execute captures
 * output and waits, ExecuteAsync runs with a visible window and reports the exit code through a
 * task. Every Process object created here is disposed, either by using blocks, finally blocks or
 * the Exited handler.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using System.ComponentModel;
using Jaltalia.Diagnostics.Internal;

namespace Jaltalia.Diagnostics
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Milliseconds KillProcess waits for each killed process to exit.
        /// </summary>
        private const int threeSeconds = 3000;

        /// <summary>
        /// Restarts the current process by startint an new one and killing
        /// the current one.
        /// </summary>
        /// <param name="arguments">Command line arguments.</param>
        public static void RestartProcess(string? arguments = null)
        {
            using var _ = Process.Start(EnvironmentHelper.MainAssembly!.Location, arguments ?? string.Empty);
            // The new instance is started before the current process exits with code 0.
            Environment.Exit(0);
        }

        /// <summary>
        /// Kills all instances of a process by name.
        /// </summary>
        /// <param name="processName">The name of the process to kill.</param>
        public static void KillProcess(string processName)
        {
            // Starts true and is cleared by any process that survives or refuses access; the loop
            // still visits all remaining processes before throwing.
            bool killed = true;

            foreach (var process in Process.GetProcessesByName(processName))
            {
                try
                {
                    if (!process.HasExited)
                    {
                        try
                        {
                            // Kill can throw InvalidOperationException when the process exits
                            // between the HasExited check and the call; that case is ignored and
                            // the second check decides.
                            process.Kill();
                            process.WaitForExit(threeSeconds);
                        }
                        catch (InvalidOperationException)
                        {}
                    }

                    if (!process.HasExited)
                    {
                        killed = false;
                    }
                }
                catch (Win32Exception)
                {
                    killed = false;
                }
                finally
                {
                    process.Dispose();
                }
            }

            if (!killed)
            {
                // When no process matches the name, nothing is thrown.
                throw new IOException(JaltaliaErrors.TerminateProcessFailed);
            }
        }

        /// <summary>
        /// Determines whether there is any running process by name.
        /// </summary>
        /// <param name="processName">Name of one of the processes in question.</param>
        public static bool IsProcessRunning(string processName)
        {
            var processes = Process.GetProcessesByName(processName);
            try
            {
                // The result is computed before the finally block disposes every Process handle.
                return !processes.IsNullOrEmpty();
            }
            finally
            {
                foreach(var process in processes)
                    process.Dispose();
            }
        }

        public static IList<string> Execute(string filename, string arguments, string? workingDirectory = null, int expectedExitCode = 0) 
        {
            using var process = StartProcess(filename, arguments, workingDirectory, shouldCaptureOutput: true);
            // The collector is created before Start and BeginOutputReadLine, and its Content
            // supplies both the returned lines and the fallback error text.
            var collector = new OutputCollector(process);

            process.Start();
            process.BeginOutputReadLine();
            // Standard error is read synchronously while standard output is read asynchronously,
            // so neither full pipe can block the child.
            var errors = process.StandardError.ReadToEnd();
            process.WaitForExit();

            if (process.ExitCode != expectedExitCode)
            {
                // When the child wrote nothing to standard error, the collected standard output is
                // used as the exception text.
                if (errors.IsNullOrEmpty())
                    errors = collector.Content.ToString(" ");

                throw new InvalidOperationException($"{filename} {arguments}: {errors}");
            }

            return collector.Content;
        }

        public static Task<int> ExecuteAsync(string filename, string arguments, string? workingDirectory = null)
        {
            var process = StartProcess(filename, arguments, workingDirectory, shouldCaptureOutput: false);
            var taskCompletionSource = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);

            // The handler owns the process: it completes the task with the exit code and then
            // disposes it.
            process.Exited += (sender, args) =>
            {
                taskCompletionSource.SetResult(process.ExitCode);
                process.Dispose();
            };

            // Exited is raised only when this is set, and it must be set before Start.
            process.EnableRaisingEvents = true;
            process.Start();

            return taskCompletionSource.Task;
        }

        private static Process StartProcess(string filename, string arguments, string? workingDirectory, bool shouldCaptureOutput)
        {
            var process = new Process();

            try
            {
                // UseShellExecute is always false, which redirection requires; capturing mode also
                // hides the window and redirects both streams.
                process.StartInfo = new ProcessStartInfo
                {
                    WindowStyle = shouldCaptureOutput ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal,
                    CreateNoWindow = shouldCaptureOutput,
                    UseShellExecute = false,
                    RedirectStandardOutput = shouldCaptureOutput,
                    RedirectStandardError = shouldCaptureOutput,
                    FileName = filename,
                    Arguments = arguments
                };

                // A null or empty directory leaves the default working directory in place.
                if (!workingDirectory.IsNullOrEmpty())
                {
                    process.StartInfo.WorkingDirectory = workingDirectory;
                }

                return process;
            }
            catch
            {
                // On a configuration failure the unstarted process is disposed before the
                // exception continues; on success the caller owns it.
                process.Dispose();
                throw;
            }
        }
    }
}
