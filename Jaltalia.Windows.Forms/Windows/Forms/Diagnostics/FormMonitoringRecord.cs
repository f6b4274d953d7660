using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Internal;
using Jaltalia.PersistenceFramework;
using Jaltalia.Security;
using Jaltalia.Security.Cryptography.Internal;
using Jaltalia.Windows.Forms.Commands;
using Jaltalia.Windows.Forms.Diagnostics.Internal;

namespace Jaltalia.Windows.Forms.Diagnostics
{
    /// <summary>
    /// Represents form monitoring records.
    /// </summary>
    public sealed class FormMonitoringRecord
    {
        /// <summary>
        /// Form, command and focus records are queued on close even when they took zero
        /// milliseconds; other entry types are queued only when their duration is above zero.
        /// </summary>
        private static readonly FormMonitoringEntryType[] formTypesAlwaysToWrite= { FormMonitoringEntryType.Form, FormMonitoringEntryType.Command, FormMonitoringEntryType.Focus };
        /// <summary>
        /// The user name is stored only as an MD5 hash of its UTF-8 bytes. It is computed once per
        /// process, so every record shares the same value.
        /// </summary>
        private static readonly string userName = HashBase<System.Security.Cryptography.MD5>.Get(PermissionContext.CurrentUser.UserName, Encoding.UTF8);
        /// <summary>
        /// This is the stack of records still open. The newest open record becomes the parent of
        /// the next one created, so nesting follows creation order across all threads.
        /// </summary>
        private static readonly List<FormMonitoringRecord> pendingRecords = new List<FormMonitoringRecord>();
        /// <summary>
        /// This holds the form currently being constructed. While set, it takes priority over the
        /// active form when a record has no form of its own.
        /// </summary>
        private static object creatingForm;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        /// <summary>
        /// Gets the identifier of this record.
        /// </summary>
        /// <value>The identifier of this record.</value>
        public string Id { get; } = GuidGenerator.SequentialGuidString();

        /// <summary>
        /// Gets the date and time this record was created.
        /// </summary>
        /// <value>The date and time this record was created.</value>
        public DateTime CreationDate { get; } = EnvironmentHelper.Now;

        /// <summary>
        /// Gets the user name associated with this record.
        /// </summary>
        /// <value>The user name associated with this record.</value>
        public string CreationUser { get; } = userName;

        /// <summary>
        /// Gets the roles of the current user.
        /// </summary>
        /// <value>The roles of the current user.</value>
        public string Roles { get; } = FormMonitor.UserRoles;

        /// <summary>
        /// Gets the application name of this process.
        /// </summary>
        /// <value>The application name of this process.</value>
        public string ApplicationName { get; } = EnvironmentHelper.ApplicationName;

        /// <summary>
        /// Gets the type of this entry.
        /// </summary>
        /// <value>The type of this entry.</value>
        public FormMonitoringEntryType EntryType { get; }

        /// <summary>
        /// Gets the name of the form with which this record is associated.
        /// </summary>
        /// <value>The name of the form with which this record is associated.</value>
        public string FormName { get; }

        /// <summary>
        /// Gets the command name associated with this record.
        /// </summary>
        /// <value>The command name associated with this record.</value>
        public string CommandName { get; private set; }

        /// <summary>
        /// Gets the identifier of the parent of this record.
        /// </summary>
        /// <value>The identifier of the parent of this record.</value>
        public string ParentId { get; }

        /// <summary>
        /// Gets the type of the object associated with this record.
        /// </summary>
        /// <value>The type of the object associated with this record.</value>
        public string ObjectType { get; private set; }

        /// <summary>
        /// Gets the key of the object associated with this record.
        /// </summary>
        /// <value>The key of the object associated with this record.</value>
        public string ObjectKey { get; private set; }

        /// <summary>
        /// Gets the duration in millisecond.
        /// </summary>
        /// <value>The duration in millisecond.</value>
        public long Duration { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormMonitoringRecord"/> class.
        /// </summary>
        /// <param name="form">The Windows Form associated with this instance.</param>
        public FormMonitoringRecord(object form)
            : this(FormMonitoringEntryType.Form, form)
        {
            // This is set only after the chained constructor has run, so the form record itself
            // resolves its form from the argument. Records created during the form's construction
            // then attach to it.
            creatingForm = form;
        }

        internal FormMonitoringRecord(FormMonitoringEntryType entryType, object form)
        {
            // When monitoring is disabled the record stays empty: no form name, no parent, and it
            // is never tracked. A later Close finds it missing from the pending list and returns
            // early.
            if (!FormMonitor.IsEnabled)
                return;

            EntryType = entryType;

            if (form == null)
                form = GetCurrentForm();

            // "." marks a record for which no form could be found.
            FormName = form?.GetType().FullName ?? ".";

            lock (pendingRecords)
            {
                // Take the parent under the same lock as the Add, so that two threads cannot both
                // read the same last entry and then interleave their inserts.
                var index = pendingRecords.Count;
                if (index > 0)
                    ParentId = pendingRecords[index - 1].Id;

                pendingRecords.Add(this);
            }

            // The record is shown as soon as it opens. Its duration fills in later, when Close
            // runs.
            FormMonitor.RecordsToDisplay.Enqueue(this);
        }

        /// <summary>
        /// Closes this record.
        /// </summary>
        public void Close()
        {
            stopwatch.Stop();
            lock (pendingRecords)
            {
                // A record that is closed twice, or was never tracked, is ignored. This makes
                // Close safe to call from any After handler.
                if (!pendingRecords.Remove(this))
                    return;
            }
            Duration = stopwatch.ElapsedMilliseconds;

            // For example, a search that took 0 ms is dropped, while a focus record that took 0 ms
            // is still written.
            if (Duration > 0 || formTypesAlwaysToWrite.Contains(EntryType))
                FormMonitor.QueueFunc(this);

            // ReSharper disable once RedundantCheckBeforeAssignment
            if (EntryType == FormMonitoringEntryType.Form)
                creatingForm = null;
        }

        /// <summary>
        /// The handlers are static and are never removed, so this must run only once per process or
        /// every event will be recorded twice.
        /// </summary>
        internal static void SetHooks()
        {
            Commands.CommandBase.BeforeCommand += CommandBase_BeforeCommand;
            Commands.CommandBase.AfterCommand += CommandBase_AfterCommand;
            JaltaliaConnection.BeforeQueryData += JaltaliaConnection_BeforeQueryData;
            JaltaliaConnection.AfterQueryData += JaltaliaConnection_AfterQueryData;
            JaltaliaConnection.BeforeQueryObjects += JaltaliaConnection_BeforeQueryObjects;
            JaltaliaConnection.AfterQueryObjects += JaltaliaConnection_AfterQueryObjects;
        }

        internal static void FocusChanged(Control control)
        {
            var form = control.FindForm();
            // Focus moves inside the monitor window itself are skipped, so that viewing records
            // does not generate new ones.
            if (form is FormMonitorForm)
                return;

            // The record is closed at once, so it does not stay in the pending list or become the
            // parent of later records.
            var record = new FormMonitoringRecord(FormMonitoringEntryType.Focus, form)
            {
                CommandName = GetAccessibleName(control),
                ObjectType = control.GetType().Name,
            };
            record.Close();
        }

        /// <summary>
        /// This builds a dotted path from the outermost named ancestor, for example
        /// "MainForm.panel1.okButton". Unnamed controls are skipped, and if nothing in the chain
        /// has a name the result is "&lt;unknown&gt;".
        /// </summary>
        private static string GetAccessibleName(Control control)
        {
            var parent = control.Parent;

            var parentName = parent != null ? GetAccessibleName(parent) : null;
            var name = control.Name;
            if (name.IsNullOrEmpty())
                return !parentName.IsNullOrEmpty() ? parentName : "<unknown>";

            return !parentName.IsNullOrEmpty() ? parentName + '.' + name : name;
        }

        private static void CommandBase_BeforeCommand(object sender, ref object monitor)
        {
            var command = (Commands.CommandBase) sender;
            var record = new FormMonitoringRecord(FormMonitoringEntryType.Command, command.CommandProvider?.ViewModel?.ContainerControl)
            {
                CommandName = ((IJaltaliaCommand) command).Name,
            };

            var entityCommand = sender as EntityCommandBase;
            var entity = entityCommand?.BindingSource?.Current as IBusinessEntity;
            if (entity != null)
            {
                record.ObjectType = entity.EntityType.Name;
                record.ObjectKey = entity.Key.ToString();
            }

            // The record is handed back through the ref argument so that AfterCommand can close
            // the same instance.
            monitor = record;
        }

        private static void CommandBase_AfterCommand(object sender, ref object monitor)
        {
            (monitor as FormMonitoringRecord)?.Close();
        }

        private static void JaltaliaConnection_BeforeQueryData(object sender, QueryDataEventArgs e)
        {
            var parameter = e.Parameter;
            // Queries without metadata are not recorded.
            if (parameter == null || parameter.MetadataOption == MetadataOption.ExcludeMetadata)
                return;

            e.Monitor = new FormMonitoringRecord(FormMonitoringEntryType.Search, null)
            {
                ObjectType = FirstLineOfString(parameter.SqlCommand),
                ObjectKey = parameter.Parameters?.ToString(ValueToString, ","),
            };
        }

        private static void JaltaliaConnection_AfterQueryData(object sender, QueryDataEventArgs e)
        {
            (e.Monitor as FormMonitoringRecord)?.Close();
        }

        private static void JaltaliaConnection_BeforeQueryObjects(object sender, QueryObjectsEventArgs e)
        {
            var parameter = e.Parameter;
            if (parameter == null || parameter.MetadataOption == MetadataOption.ExcludeMetadata)
                return;

            e.Monitor = new FormMonitoringRecord(FormMonitoringEntryType.Entity, null)
            {
                ObjectType = parameter.TableIdentifier.ToString(),
                ObjectKey = DictionaryToString(parameter.Parameters),
            };
        }

        private static void JaltaliaConnection_AfterQueryObjects(object sender, QueryObjectsEventArgs e)
        {
            (e.Monitor as FormMonitoringRecord)?.Close();
        }

        private static object GetCurrentForm()
        {
            // The form under construction comes first, then the active form, then the first open
            // form. The result is null when no form is open.
            return creatingForm ?? Form.ActiveForm ?? Application.OpenForms.OfType<Form>().FirstOrDefault();
        }

        private static string FirstLineOfString(string value)
        {
            // The SQL text must not be null. Only Environment.NewLine ("\r\n" on Windows) counts
            // as a line break, so text that uses bare "\n" is kept whole.
            var index = value.IndexOf(Environment.NewLine, StringComparison.Ordinal);
            return index < 0 ? value : value.Substring(0, index);
        }

        private static string DictionaryToString(IDictionary<string, object> value)
        {
            return string.Join(",",
                from item in value
                select item.Key + '=' + ValueToString(item.Value));
        }

        private static string ValueToString(object value)
        {
            // Strings are quoted and sequences are bracketed recursively. For example, a list
            // holding "a" and 1 gives ['a',1], and null gives <null>.
            if (value is string)
                return '\'' + ((string) value) + '\'';
            if (value is IEnumerable<object>)
                return '[' + string.Join(",", ((IEnumerable<object>) value).Select(ValueToString)) + ']';

            return value?.ToString() ?? "<null>";
        }
    }
}
