using System;
using System.Collections.Concurrent;
using System.Windows.Forms;

using Jaltalia.Windows.Forms.Diagnostics.Internal;

namespace Jaltalia.Windows.Forms.Diagnostics
{
    /// <summary>
    /// Provides basic features for monitoring of Windows Forms.
    /// </summary>
    public static class FormMonitor
    {
        #region Properties

        /// <summary>
        /// This stays null until Initialize runs.
        /// </summary>
        private static Action<FormMonitoringRecord> queueFunc;

        /// <summary>
        /// Gets the action which adds a record to the queue for insertion in the central repository.
        /// </summary>
        /// <value>The queue action.</value>
        internal static Action<FormMonitoringRecord> QueueFunc
        {
            // Any use before Initialize fails here with a clear message rather than a null
            // reference.
            get { return queueFunc ?? throw new InvalidOperationException(FormErrors.FormMonitorNotInitialized); }
        }

        private static ConcurrentQueue<FormMonitoringRecord> recordsToDisplay;

        /// <summary>
        /// Gets the queue with monitoring records.
        /// </summary>
        /// <value>The records to display.</value>
        internal static ConcurrentQueue<FormMonitoringRecord> RecordsToDisplay
        {
            // The queue is created on first access. After StopDisplay it is created again empty on
            // the next access.
            get { return recordsToDisplay ?? (recordsToDisplay = new ConcurrentQueue<FormMonitoringRecord>()); }
        }

        /// <summary>
        /// Gets a value indicating whether form monitoring is initialized.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        internal static bool IsEnabled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether form monitoring records all message 
        /// processing or only the record generating part.
        /// </summary>
        /// <value><c>true</c> if fully extended; otherwise, <c>false</c>.</value>
        public static bool IsExtended { get; private set; }

        /// <summary>
        /// Gets the (all) users roles for display.
        /// </summary>
        /// <value>The user roles.</value>
        internal static string UserRoles { get; private set; } = string.Empty;

        #endregion

        #region API

        /// <summary>
        /// Initializes form monitoring for the application.
        /// </summary>
        /// <param name="queueFunc">The queue function storing the records in the central repository.</param>
        /// <param name="userRoles">The user roles.</param>
        /// <param name="isExtended">The extended mode for form monitoring.</param>
        public static void Initialize(Action<FormMonitoringRecord> queueFunc, string userRoles, bool isExtended)
        {
            // The settings are stored before SetHooks. IsEnabled is set last, so it turns true
            // only after setup has finished.
            FormMonitor.queueFunc = queueFunc;
            // The value is stored as given, so null replaces the empty default.
            UserRoles = userRoles;
            IsExtended = isExtended;
            FormMonitoringRecord.SetHooks();
            if (IsExtended)
            {
                // Each call with isExtended true adds another FocusMessageFilter to the
                // application.
                Application.AddMessageFilter(new FocusMessageFilter());
            }

            IsEnabled = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stops displaying record in the GUI.
        /// </summary>
        internal static void StopDisplay()
        {
            // This drops all records not yet displayed.
            recordsToDisplay = null;
        }

        #endregion
    }
}
