/*
 * Runs an application update in the foreground while showing a progress dialog. Execute delegates
 * to the base update, and the overrides here hook into its download and file steps. Progress
 * events from UpdateInformation feed the dialog's current, total and percent fields, and
 * HandleBytesReceived pumps the message loop so the dialog keeps repainting. Once the files are
 * handled, the process restarts the application or starts the reactivation executable, then exits.
 * Any failure closes the dialog, is logged, and goes to an optional caller handler, which also
 * receives the default error dialog as a fallback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Windows.Forms.Dialogs;

namespace Jaltalia.Windows.Forms.Deployment
{
    internal sealed class InteractiveApplicationUpdate : ApplicationUpdateBase
    {
        static readonly JaltaliaLog logger = new JaltaliaLog(typeof(InteractiveApplicationUpdate));
        /// <summary>
        /// Gets the exception plus HandleUpdateErrorCore, so a custom handler can still fall back
        /// to the default dialog; when null, the default dialog is shown directly.
        /// </summary>
        readonly Action<Exception, Action<Exception>> handleUpdateError;
        readonly string applicationLocation;
        readonly JaltaliaDeploymentDialog updateDialog = new JaltaliaDeploymentDialog(FormMessages.DeploymentDialogTitle, FormMessages.DeploymentDialogDescription, 100);

        internal InteractiveApplicationUpdate(Action<Exception, Action<Exception>> handleUpdateError, string applicationLocation, bool shouldCompressFiles)
            :base(shouldCompressFiles)
        {
            this.handleUpdateError = handleUpdateError;
            this.applicationLocation = applicationLocation;
        }

        internal sealed override void Execute()
        {
            try
            {
                base.Execute();
            }
            catch (Exception exception)
            {
                // The dialog may already be disposed when the failure happens, and closing a
                // disposed form would throw.
                if (!updateDialog.IsDisposed)
                    updateDialog.Close();
                logger.Error("InteractiveApplicationUpdate.PerformUpdate failed", exception);
                HandleUpdateError(exception);
            }
        }

        private void HandleUpdateError(Exception exception)
        {
            if (handleUpdateError != null)
                handleUpdateError(exception, HandleUpdateErrorCore);
            else
                HandleUpdateErrorCore(exception);
        }

        private static void HandleUpdateErrorCore(Exception exception)
        {
            // Wraps the failure as an OperationCanceledException whose message names the
            // application, keeping the original as the inner exception.
            using (var dialog = new ExceptionDialog(new OperationCanceledException(FormErrors.ApplicationUpdateFailed.FormatWith(EnvironmentHelper.ApplicationName), exception)))
                dialog.ShowDialog();
        }

        protected sealed override void UpdateFiles(DirectoryInfo tempPath, IList<JaltaliaDeploymentFileInfo> filesToUpdate)
        {
            // When DoUpdateFiles returns true, the temp directory is removed and the application
            // is started again. Otherwise the reactivation executable is started with parameters
            // built from the temp directory.
            if(DoUpdateFiles(tempPath, filesToUpdate))
                CleanupAndRestart(tempPath);
            else
                CallReactivateExe(tempPath);
            // Ends the process with code 0 on both branches, so the caller of Execute never
            // continues after a completed file update.
            Environment.Exit(0);
        }

        void CleanupAndRestart(DirectoryInfo tempPath)
        {
            tempPath.Delete(true);
            // Disposing only releases this process's handle to the started application, which
            // keeps running.
            Process.Start(applicationLocation).Dispose();
        }

        void CallReactivateExe(DirectoryInfo tempPath)
        {
            Process.Start(Path.Combine(JaltaliaDeployment.BaseDirectory.FullName, ReActivateFilename), CreateReActivateParameters(tempPath).ToString()).Dispose();
        }

        protected sealed override UpdateInformation CreateUpdateInformation(IList<JaltaliaDeploymentFileInfo> updateFiles)
        {
            var updateInformation = base.CreateUpdateInformation(updateFiles);
            updateInformation.UpdatePercent += updateInformation_OnUpdatePercent;
            updateInformation.UpdateTotal += updateInformation_OnUpdateTotal;
            updateInformation.UpdateCurrent += updateInformation_OnUpdateCurrent;

            return updateInformation;
        }

        protected sealed override void HandleBytesReceived(UpdateInformation updateInformation, JaltaliaDeploymentEventArgs args)
        {
            base.HandleBytesReceived(updateInformation, args);
            // Runs on every bytes-received notification, letting the dialog repaint and respond
            // while the download holds the UI thread.
            Application.DoEvents();
        }

        private void updateInformation_OnUpdateCurrent(string text)
        {
            updateDialog.SetCurrent(text);
            updateDialog.Update();
        }

        private void updateInformation_OnUpdateTotal(string text)
        {
            updateDialog.SetTotal(text);
            updateDialog.Update();
        }

        private void updateInformation_OnUpdatePercent(int percent)
        {
            updateDialog.SetProgress(percent);
            // For 42 percent, the title becomes the dialog title followed by " -- 42%", formatted
            // with the invariant culture.
            updateDialog.SetTitle(string.Format(CultureInfo.InvariantCulture, "{0} -- {1}%", FormMessages.DeploymentDialogTitle, percent));
            updateDialog.Update();
        }

        protected sealed override void DownloadStarting()
        {
            base.DownloadStarting();
            updateDialog.Show();
            // Set after Show so the now-visible dialog stays above other windows during the
            // download.
            updateDialog.TopMost = true;
            updateDialog.Update();
        }

        protected sealed override void DownloadFinished()
        {
            base.DownloadFinished();
            updateDialog.Close();
        }

        internal sealed override ReActivateParameterBuilder CreateReActivateParameters(DirectoryInfo tempPath)
        {
            var builder = base.CreateReActivateParameters(tempPath);
            // Passes the application path so the reactivation executable can start it once it has
            // finished.
            builder.SetStartApplicationPath(applicationLocation);
            return builder;
        }

        public sealed override void Dispose()
        {
            // Guards against a second dispose, since Close may already have disposed the dialog.
            if (!updateDialog.IsDisposed)
                updateDialog.Dispose();
            base.Dispose();
        }
    }
}
