/*
 * Supplies the Outlook automation object. Unless a new instance is forced, it attaches to an
 * Outlook that is already running; failing that, it starts the process and retries the attach
 * until it works or the timer runs out.
 */
using Jaltalia.Diagnostics;
using Jaltalia.Office.Automation.Internal;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Jaltalia.Office.Automation.Outlook
{
    public sealed class OutlookApplication : OfficeApplication<OutlookApplication>
    {
        private const int timeout = 10000;

        /// <summary>
        /// The Outlook application object for late-bound calls.
        /// </summary>
        internal dynamic ComObject => Instance;

        internal override object GetOrCreateApplication()
        {
            if (ForceNewInstance)
                return base.GetOrCreateApplication();

            try
            {
                return Marshal.GetActiveObject(ApplicationTypeName);
            }
            catch (COMException)
            {
                // A process that has just started needs time before its object can be looked up,
                // so the attach is retried here instead of failing on the first error.
                var timer = new IntervalTimer(timeout, true);
                StartProcess();
                do
                {
                    try
                    {
                        return Marshal.GetActiveObject(ApplicationTypeName);
                    }
                    catch (COMException)
                    {
                        // Each failed attempt pauses 100 ms before the timer is checked again.
                        Thread.Sleep(100);
                    }

                } while (!timer.IsElapsed);
                throw new TimeoutException(ComponentErrors.CannotStartMailApplication);
            }
        }
    }
}
