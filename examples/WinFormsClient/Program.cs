/*
 * Starts the WinForms example. It sets the service binding and the application name, then
 * initialises the connection, the framework, the form manager, permissions and the exception
 * dialog. It shows the logon dialog and, once logon is committed, opens the edit form of customer
 * 1 and runs a message loop that ends when that form closes. With -auto, a chain of one-shot UI
 * timers drives the dialogs; each step schedules the next, so the steps run in order on the UI
 * thread while a modal dialog or Application.Run pumps messages. Field reads the private controls
 * of framework dialogs by reflection.
 */
using System.Reflection;
using System.ServiceModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Jaltalia.Configuration;
using Jaltalia.Data;
using Jaltalia.Diagnostics;
using Jaltalia.Locking;
using Jaltalia.PersistenceFramework;
using Jaltalia.Security;
using Jaltalia.Security.Internal;
using Jaltalia.Windows.Forms.Dialogs;
using Jaltalia.Windows.Forms.EntitySupport;

namespace Jaltalia.Examples
{
    /// <summary>
    /// Logs on with the framework's logon dialog and opens the edit form of customer 1. With -auto it fills the dialogs
    /// itself: logs on, saves a new city, shows the exception dialog of a missing customer and closes after a few seconds.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // This is LINQ Contains on the argument array, so only an exact, case-sensitive
            // "-auto" matches.
            bool auto = args.Contains("-auto");
            DataAccessServerEndpointElement.DefaultBinding = new BasicHttpBinding { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = int.MaxValue };
            EnvironmentHelper.ApplicationName = "JaltaliaClient";
            JaltaliaConnection.Initialize(false);
            FrameworkConfig.Initialize(new JaltaliaConnection(), ClientLockManager.Instance, TimeSpan.FromMinutes(5));
            // The attribute-based provider lets FormManager.Edit below find CustomerEditForm
            // through its Form attribute.
            FormManager.Initialize(new AttributeBasedFormProvider());
            PermissionContext.Initialize();
            ExceptionDialog.Initialize();

            using (var dialog = new XtraLogonDialog())
            {
                // The timer starts before ShowDialog, and the dialog's modal loop then delivers
                // its tick one second later.
                if (auto)
                    After(1000, () =>
                    {
                        Field<TextEdit>(dialog, "edUsername").Text = "anna";
                        Field<TextEdit>(dialog, "edPassword").Text = "secret";
                        Field<SimpleButton>(dialog, "btnOK").PerformClick();
                    });
                // Committed is false when the dialog is cancelled, and Main then returns without
                // opening any form.
                var logon = ((ILogonDialog)dialog).ShowDialog();
                Console.WriteLine("Logon dialog: {0}", logon.Committed ? "user " + logon.UserName : "canceled");
                if (!logon.Committed)
                    return;
            }

            // This is declared at method scope, so the context lives on through Application.Run
            // and is disposed only after the loop ends.
            using var context = new DataContext();
            // The cast throws if FormManager returns a form of any other type.
            var form = (CustomerEditForm)FormManager.Edit(context.Get<Customer>(1L));
            // Application.Run below has no main form, so this ExitThread is what ends the message
            // loop.
            form.FormClosed += (_, _) => Application.ExitThread();
            if (auto)
                After(2000, () =>
                {
                    Console.WriteLine("Edit form shows: {0} ({1})", form.NameEdit.Text, form.CityEdit.Text);
                    // This raises EditValueChanged, and the OnPropertyChanged binding passes
                    // "Luzern" to the entity's City before the save click one second later.
                    form.CityEdit.EditValue = "Luzern";
                    After(1000, () =>
                    {
                        form.SaveButton.PerformClick();
                        using (var reader = new DataContext())
                        {
                            // The separate reader context loads customer 1 again to show what the
                            // commit stored.
                            var saved = reader.Get<Customer>(1L);
                            Console.WriteLine("Saved by the commit command, read back: {0} ({1})", saved.Name, saved.City);
                        }
                        // This is scheduled before the error click below, whose handling opens the
                        // exception dialog that this step then reads and closes.
                        After(2000, () =>
                        {
                            // Single throws unless exactly one ExceptionDialog is open at this
                            // point.
                            var dialog = Application.OpenForms.OfType<ExceptionDialog>().Single();
                            Console.WriteLine("Exception dialog shows: {0}", Field<Label>(dialog, "errorLabel").Text);
                            Field<SimpleButton>(dialog, "closeButton").PerformClick();
                            // Closing the form raises FormClosed, whose handler exits the message
                            // loop.
                            After(1000, form.Close);
                        });
                        // As with a click of the user, the error goes to the application's thread exception handler.
                        try { form.ErrorButton.PerformClick(); }
                        catch (Exception e) { Application.OnThreadException(e); }
                    });
                });
            Application.Run();
        }

        /// <summary>Runs the action once on the UI thread after the given time.</summary>
        private static void After(int milliseconds, Action action)
        {
            // A WinForms timer ticks on the UI thread through the message loop, so it fires only
            // while Application.Run or a modal dialog is pumping messages.
            var timer = new System.Windows.Forms.Timer { Interval = milliseconds };
            // Disposing the timer on its first tick stops it, so the action runs once. The action
            // runs after the dispose, so a step that throws still leaves no timer running.
            timer.Tick += (_, _) => { timer.Dispose(); action(); };
            timer.Start();
        }

        /// <summary>
        /// A missing field makes GetField return null, which the ! lets through, so GetValue throws
        /// NullReferenceException. A field of another type throws InvalidCastException.
        /// </summary>
        private static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(owner);
    }
}
