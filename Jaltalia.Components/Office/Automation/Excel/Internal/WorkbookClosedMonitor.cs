/*
 * Watches an Excel application's COM events to raise WorkbookClosed once a given workbook,
 * identified by its name, has closed. WorkbookBeforeClose records the open-workbook count when the
 * tracked workbook starts closing uncancelled. A later activation of another workbook with a lower
 * count confirms the close. A window deactivation while one workbook is open also fires. Firing
 * detaches all three handlers before raising the event.
 */
namespace Jaltalia.Office.Automation.Excel.Internal
{
    using Microsoft.CSharp.RuntimeBinder;
    using System;
    using System.Runtime.InteropServices;

    internal sealed class WorkbookClosedMonitor
    {
        /// <summary>
        /// The delegates are kept in fields so the same instances passed to AddEventHandler can
        /// later be passed to RemoveEventHandler.
        /// </summary>
        private readonly WorkbookBeforeCloseHandler workbookBeforeCloseHandler;
        private readonly WindowDeactivateHandler windowDeactivateHandler;
        private readonly WorkbookActivateHandler workbookActivateHandler;

        private readonly ComAwareEventInfo workbookBeforeCloseInfo = new ComAwareEventInfo(typeof(IAppEventsEvent), "WorkbookBeforeClose");
        private readonly ComAwareEventInfo windowDeactivateInfo = new ComAwareEventInfo(typeof(IAppEventsEvent), "WindowDeactivate");
        private readonly ComAwareEventInfo workbookActivateInfo = new ComAwareEventInfo(typeof(IAppEventsEvent), "WorkbookActivate");

        private readonly dynamic application;
        private readonly string workbookName;
        /// <summary>
        /// Workbook count captured at BeforeClose of the tracked workbook; zero means no close is
        /// pending.
        /// </summary>
        private int pendingNumberOfWorkbooks;

        internal WorkbookClosedMonitor(object workbook)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException("workbook");
            }


            // Only the name is kept, and events are matched against it rather than against the COM
            // object.
            this.workbookName = ((dynamic)workbook).Name;
            this.application = ((dynamic)workbook).Application;

            this.workbookBeforeCloseHandler = this.Application_WorkbookBeforeClose;
            this.windowDeactivateHandler = this.Application_WindowDeactivate;
            this.workbookActivateHandler = this.Application_WorkbookActivate;

            this.workbookBeforeCloseInfo.AddEventHandler(this.application, this.workbookBeforeCloseHandler);
            this.windowDeactivateInfo.AddEventHandler(this.application, this.windowDeactivateHandler);
            this.workbookActivateInfo.AddEventHandler(this.application, this.workbookActivateHandler);
        }

        internal event EventHandler WorkbookClosed;

        private void Application_WorkbookBeforeClose(dynamic workbook, ref bool cancel)
        {
            // A close already cancelled by an earlier handler is ignored, leaving any earlier
            // pending count unchanged.
            if (!cancel && this.workbookName == workbook.Name)
            {
                this.pendingNumberOfWorkbooks = application.Workbooks.Count;
            }
        }

        private void Application_WindowDeactivate(dynamic workbook, dynamic window)
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (1 == this.application.Workbooks.Count)
            {
                this.FireWorkbookClosed();
            }
            // ReSharper restore ConditionIsAlwaysTrueOrFalse
        }

        private void Application_WorkbookActivate(dynamic workbook)
        {
            // Example: two workbooks open, tracked one closes, recorded count 2; the other
            // activates with Count 1, and 1 < 2 fires.
            if (workbook.Name != this.workbookName && this.application.Workbooks.Count < this.pendingNumberOfWorkbooks)
            {
                this.FireWorkbookClosed();
            }
            else
            {
                // Any other activation clears the pending count, so a stale close cannot fire
                // later.
                this.pendingNumberOfWorkbooks = 0;
            }
        }

        private void FireWorkbookClosed()
        {
            this.workbookBeforeCloseInfo.RemoveEventHandler(this.application, this.workbookBeforeCloseHandler);
            this.windowDeactivateInfo.RemoveEventHandler(this.application, this.windowDeactivateHandler);
            this.workbookActivateInfo.RemoveEventHandler(this.application, this.workbookActivateHandler);
            if (this.WorkbookClosed != null) { this.WorkbookClosed(this, EventArgs.Empty); }
        }

        private delegate void WorkbookBeforeCloseHandler(object workbook, ref bool cancel);

        private delegate void WindowDeactivateHandler(object workbook, object window);

        private delegate void WorkbookActivateHandler(object workbook);
    }
}
