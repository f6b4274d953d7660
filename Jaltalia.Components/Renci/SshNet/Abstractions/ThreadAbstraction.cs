/*
 * Thin wrappers over thread and task primitives. Sleep blocks the caller, and both Execute methods
 * start an action in the background and return at once, discarding the started task.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Renci.SshNet.Abstractions
{
    internal static class ThreadAbstraction
    {
        [SuppressMessage("Style", "IDE0022:Use expression body for methods")]
        public static void Sleep(int millisecondsTimeout)
        {
#pragma warning disable CA1416 // This call site is reachable on all platforms.
            Thread.Sleep(millisecondsTimeout);
#pragma warning restore CA1416 // This call site is reachable on all platforms.
        }

        public static void ExecuteThreadLongRunning(Action action)
        {
            // LongRunning asks the default scheduler for a dedicated thread rather than a pool
            // thread, which suits actions that block for a long time.
            const TaskCreationOptions options = TaskCreationOptions.LongRunning;
#pragma warning disable CA1416 // This call site is reachable on all platforms.
            Task.Factory.StartNew(action, CancellationToken.None, options, TaskScheduler.Default);
#pragma warning restore CA1416 // This call site is reachable on all platforms.
        }

        [SuppressMessage("Style", "IDE0022:Use expression body for methods")]
        public static void ExecuteThread(Action action)
        {
#pragma warning disable CA1416 // This call site is reachable on all platforms.
            // Runs the action on a thread pool thread; the caller holds no task, so the action's
            // exceptions never reach it.
            Task.Run(action);
#pragma warning restore CA1416 // This call site is reachable on all platforms.
        }
    }
}
