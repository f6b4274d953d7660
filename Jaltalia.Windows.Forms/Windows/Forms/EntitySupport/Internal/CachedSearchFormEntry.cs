/*
 * Holds a search form for a cache and disposes it without breaking a form that is still on screen.
 * Dispose hands the form off exactly once and then clears the reference, so later calls do
 * nothing.
 */
using Jaltalia.Diagnostics;
using Jaltalia.Windows.Forms.Threading.Tasks;
using System;

namespace Jaltalia.Windows.Forms.EntitySupport.Internal
{
    internal sealed class CachedSearchFormEntry : IDisposable
    {
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(CachedSearchFormEntry));

        internal IJaltaliaSearchFormInternal Form { get; private set; }
        /// <summary>
        /// Each entry has its own scheduler from TaskHelper; hidden forms are disposed through it.
        /// </summary>
        private readonly System.Threading.Tasks.TaskScheduler scheduler = TaskHelper.CreateTaskScheduler();

        internal CachedSearchFormEntry(IJaltaliaSearchFormInternal form)
        {
            Form = form;
        }

        public void Dispose()
        {
            if (Form != null)
            {
                logger.WarnFormat("Dispose: {0}, {1}, {2}", Form.GetType(), Form.GetHashCode(), Form.Visible);
                //ein modessentes Dispose Event kann erst stattfinden, wenn ein ggf. modessenter Konstuktor sein Ende gefunden hat.
                IJaltaliaSearchFormInternal toDispose = Form;
                // A visible form is not disposed now: disposal is deferred to its next
                // VisibleChanged event, for example when it is hidden or closed.
                if (Form.Visible)
                {
                    Form.VisibleChanged += new EventHandler((sender, args) =>
                    {
                        toDispose.Dispose();
                    });
                }
                else
                {
                    // A hidden form is disposed in a task queued on this entry's scheduler, not
                    // inline in Dispose.
                    System.Threading.Tasks.Task.Factory.Run(toDispose.Dispose, scheduler);
                }
            }
            // Clearing Form turns any later Dispose call into a no-op.
            Form = null;
            GC.SuppressFinalize(this);
        }
    }
}
