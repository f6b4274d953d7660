/*
 * Wraps one DataRow of an in-memory request table and exposes its columns as typed properties, so
 * reading or writing a property reads or writes the row directly. A new request starts as a
 * detached row, built either from queue options plus serialized request info or by Create. It
 * receives defaults in the private row constructor and joins its table only when Save is called.
 * An existing table row can be wrapped through the table constructor without any defaults being
 * applied. RetryLater clones the row into a follow-up request and marks the original as repeating,
 * and Reset puts a request back to pending.
 */
using Jaltalia.Data;
using Jaltalia.Diagnostics;
using Jaltalia.Mapping;
using Jaltalia.Messaging;
using Jaltalia.Messaging.Internal;
using Jaltalia.Security;
using Jaltalia.Serialization;
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

#pragma warning disable SA1649 // File name should match first type name

namespace Jaltalia.Runtime.InteropServices.Internal
{
    /// <summary>
    /// Wrapper für Requestdaten der asynchronen Request-Warteschlange
    /// </summary>
    internal partial struct AsyncRequest
    {
        /// <summary>
        /// Bounds for the Priority setter, which clamps rather than rejects, so 0 is stored as 1
        /// and 150 as 99.
        /// </summary>
        private const byte MinimumPriority = 1;

        private const byte MaximumPriority = 99;

        /// <summary>
        /// Written to every new detached row before options get a chance to override it, and it
        /// lies inside the clamp range.
        /// </summary>
        internal const byte DefaultPriority = 50;

        /// <summary>
        /// Table the row belongs to, taken from row.Table even while the row is still detached;
        /// Save adds the row to it and RetryLater creates sibling rows in it.
        /// </summary>
        private readonly DataTable table;

        /// <summary>
        /// Every property reads and writes this row by column index, and because the struct only
        /// holds a reference, copies of an AsyncRequest share the same row.
        /// </summary>
        internal DataRow Row { get; }

        /// <summary>
        /// Builds a fresh detached row in the table. The row constructor sets defaults, the options
        /// constructor applies scheduling values, and then the serialized info overrides method
        /// name, parameter count, parameters, request name and metadata. Nothing is added to the
        /// table until Save.
        /// </summary>
        internal AsyncRequest(DataTable table, AsyncRequestOptions options, RequestSerializationInfo requestInfo)
            : this(table, options)
        {
            this.MethodName = requestInfo.MethodName;
            this.ParameterCount = requestInfo.ParameterCount;
            this.Parameters = requestInfo.Parameters;
            this.RequestName = requestInfo.TypeName;
            this.RequestMetadata = requestInfo.Metadata;
        }

        /// <summary>
        /// Wraps the table's first row, which is already attached, so no defaults are written; a
        /// table without rows makes Rows[0] throw.
        /// </summary>
        internal AsyncRequest(DataTable table)
            : this(table.Rows[0])
        {
        }

        /// <summary>
        /// The table created here is not disposed because the returned request keeps it reachable
        /// through row.Table, and Save later adds the row to it.
        /// </summary>
        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
        internal static AsyncRequest Create()
        {
            return new AsyncRequest(CreateRequestTable().NewRow());
        }

        public override string ToString()
        {
            return this.ToString(includeDetails: false);
        }

        /// <summary>
        /// Starts the builder with the type name, so the compact form reads "AsyncRequest: Id: x -
        /// RequestName: {y} - MethodName: Execute", while the detailed form puts each field on its
        /// own line.
        /// </summary>
        internal string ToString(bool includeDetails)
        {
            StringBuilder builder = new StringBuilder(nameof(AsyncRequest), 255);
            this.WriteTo(builder, includeDetails);
            return builder.ToString();
        }

        /// <summary>
        /// Defaults are written only for detached rows; rows already in a table keep their stored
        /// values. The Pending default applies only while State is still null, so a row whose
        /// values were copied in beforehand, as in RetryLater, keeps its copied State at this
        /// point.
        /// </summary>
        private AsyncRequest(DataRow row)
        {
            this.Row = row ?? throw new ArgumentNullException(nameof(row));
            this.table = row.Table;

            if (row.RowState == DataRowState.Detached)
            {
                this.Id = EnvironmentHelper.NewGuidString(true);
                this.CreationDate = EnvironmentHelper.Now;
                this.CreationUser = PermissionContext.UserPrincipalNameWithHost;

                // These defaults are overwritten afterwards by the request-info constructor and by
                // RetryLater.
                this.MethodName = "Execute";
                this.ParameterCount = 1;
                this.Priority = DefaultPriority;
                this.RetryNumber = 0;
                if (row.IsNull((int)RequestField.State))
                {
                    this.State = MessageQueueEntryState.Pending;
                }
            }
        }

        /// <summary>
        /// Runs after the row constructor, so options.Priority replaces DefaultPriority and passes
        /// through the 1 to 99 clamp on its way into the row.
        /// </summary>
        private AsyncRequest(DataTable table, AsyncRequestOptions options)
            : this(table.NewRow())
        {
            if (this.Row.IsNull((int)RequestField.State))
            {
                this.State = MessageQueueEntryState.Pending;
            }
            this.ScheduleDate = options.ScheduleDate;
            this.ObjectKey = options.ObjectKey;
            this.ObjectType = options.ObjectType;
            this.Priority = options.Priority;
            this.QueueId = options.QueueId;
        }

        /// <summary>
        /// Accessors index the row by (int)RequestField, so the order of these Add calls must
        /// follow the enum's numeric values, with Id as column 0 and QueueId as column 1. Column
        /// names come from the enum member values. No column has a default, so a new row starts
        /// with every field null.
        /// </summary>
        internal static DataTable CreateRequestTable()
        {
            DataTable table = new DataTable("t") { Locale = CultureInfo.InvariantCulture };
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.Id), typeof(string)).MaxLength = 32;
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.QueueId), typeof(int));
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.Priority), typeof(int));
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.RequestName), typeof(string)).MaxLength = 255;
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.MethodName), typeof(string)).MaxLength = 255;
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.ParameterCount), typeof(int));
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.Parameters), typeof(string));
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.RequestMetadata), typeof(string)).MaxLength = 2000;
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.ScheduleDate), typeof(DateTime));
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.State), typeof(int));
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.StartDate), typeof(DateTime));
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.EndDate), typeof(DateTime));
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.ErrorCode), typeof(int));
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.Result), typeof(string)).MaxLength = 2000;
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.ObjectType), typeof(string)).MaxLength = 225;
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.ObjectKey), typeof(string)).MaxLength = 225;
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.ParentId), typeof(string)).MaxLength = 32;
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.RetryNumber), typeof(int));
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.CreationDate), typeof(DateTime));
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.CreationUser), typeof(string)).MaxLength = 150;
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.LastChangeDate), typeof(DateTime));
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.LastChangeUser), typeof(string)).MaxLength = 150;
            table.Columns.Add(EnumMemberValueConverter.GetEnumMemberValue(RequestField.OwnerId), typeof(string)).MaxLength = 32;
            return table;
        }

        /// <summary>
        /// Stamps the change date and user, then adds the row to its table only while it is still
        /// detached. Calling Save again on the same request therefore refreshes the stamps instead
        /// of adding a second row.
        /// </summary>
        internal void Save()
        {
            this.LastChangeDate = EnvironmentHelper.Now;
            this.LastChangeUser = PermissionContext.UserPrincipalNameWithHost;

            if (this.Row.RowState == DataRowState.Detached)
            {
                this.table.Rows.Add(this.Row);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Methode ist für Debugging-Ausgaben gedacht - da sind Exceptions eher störend")]
        private void WriteTo(StringBuilder builder, bool includeDetails)
        {
            if (includeDetails)
            {
                builder.AppendLine();
            }
            else
            {
                builder.Append(": ");
            }
            builder.Append(nameof(this.Id)).Append(": ").Append(this.Id);
            if (includeDetails)
            {
                builder.AppendLine();
                builder.Append(nameof(this.RequestName)).Append(": ").Append(this.RequestName).AppendLine();
                builder.Append(nameof(this.MethodName)).Append(": ").Append(this.MethodName).AppendLine();
                builder.Append(nameof(this.ObjectType)).Append(": ").Append(this.ObjectType).AppendLine();
                builder.Append(nameof(this.ObjectKey)).Append(": ").Append(this.ObjectKey).AppendLine();
                builder.Append(nameof(this.QueueId)).Append(": ").Append(this.QueueId);
            }
            else
            {
                builder.Append(" - ").Append(nameof(this.RequestName)).Append(": {").Append(this.RequestName).Append("} - ");
                builder.Append(nameof(this.MethodName)).Append(": ").Append(this.MethodName);
            }
            if (includeDetails)
            {
                // Parameter formatting runs inside a catch-all so a debug string never throws; on
                // failure the raw Parameters text is written instead.
                try
                {
                    builder.AppendLine();
                    DbDebug.WriteParameters(builder, this.Parameters);
                }
                catch
                {
                    builder.Append(nameof(this.Parameters)).Append(": ").Append(this.Parameters);
                }
            }
        }

        /// <summary>
        /// Copies every column into a new row of the same table. Wrapping that detached row re-runs
        /// the defaults, which gives a new Id, creation date and user but also resets method,
        /// parameter count, priority and retry count, so the initializer copies those back.
        /// ParentId points to the first request of the chain: original A with no parent yields a
        /// retry with ParentId A and RetryNumber 1, and retrying that yields ParentId A with
        /// RetryNumber 2. Timing and outcome fields are cleared and the schedule moves to now plus
        /// delay.
        /// </summary>
        internal AsyncRequest RetryLater(TimeSpan delay)
        {
            DataRow row = this.table.NewRow();
            row.ItemArray = this.Row.ItemArray;
            AsyncRequest retry = new AsyncRequest(row)
            {
                StartDate = null,
                EndDate = null,
                ScheduleDate = EnvironmentHelper.Now + delay,
                State = MessageQueueEntryState.Pending,
                ErrorCode = null,
                Result = null,
                RetryNumber = this.RetryNumber + 1,
                ParentId = this.ParentId ?? this.Id,
                MethodName = this.MethodName,
                ParameterCount = this.ParameterCount,
                Priority = this.Priority,
            };
            retry.Save();

            // The original stays in the table but is marked Repeating only after the follow-up has
            // been saved.
            this.State = MessageQueueEntryState.Repeating;
            this.Save();

            return retry;
        }

        /// <summary>
        /// Clears only the run timestamps and State; ErrorCode, Result and RetryNumber keep their
        /// values.
        /// </summary>
        internal void Reset()
        {
            this.StartDate = null;
            this.EndDate = null;
            this.State = MessageQueueEntryState.Pending;
            this.Save();
        }

        internal string Id
        {
            get
            {
                return this.GetString(RequestField.Id);
            }

            private set
            {
                SetString(RequestField.Id, value, false);
            }
        }

        internal int QueueId
        {
            get
            {
                return this.GetInt32(RequestField.QueueId);
            }

            private set
            {
                this.SetInt32(RequestField.QueueId, value);
            }
        }

        internal int Priority
        {
            get
            {
                return this.GetInt32(RequestField.Priority);
            }

            private set
            {
                this.SetInt32(RequestField.Priority, value, MinimumPriority, MaximumPriority);
            }
        }

        internal string RequestName
        {
            get
            {
                return this.GetString(RequestField.RequestName);
            }

            private set
            {
                SetString(RequestField.RequestName, value, false);
            }
        }

        internal string MethodName
        {
            get
            {
                return this.GetString(RequestField.MethodName);
            }

            private set
            {
                SetString(RequestField.MethodName, value, false);
            }
        }

        internal int ParameterCount
        {
            get
            {
                return this.GetInt32(RequestField.ParameterCount);
            }

            private set
            {
                SetInt32(RequestField.ParameterCount, value);
            }
        }

        internal string Parameters
        {
            get
            {
                return this.GetString(RequestField.Parameters);
            }
            set
            {
                SetString(RequestField.Parameters, value, allowNull: false);
            }
        }

        internal string RequestMetadata
        {
            get
            {
                return this.GetString(RequestField.RequestMetadata);
            }
            private set
            {
                SetString(RequestField.RequestMetadata, value, allowNull: false);
            }
        }

        internal DateTime ScheduleDate
        {
            get
            {
                // Value throws when the column is null, as on a row from Create, which never sets
                // it. CreationDate and LastChangeDate behave the same way, and LastChangeDate
                // stays null on a new row until the first Save.
                return this.GetDateTime(RequestField.ScheduleDate).Value;
            }
            private set
            {
                this.SetDateTime(RequestField.ScheduleDate, value);
            }
        }

        internal MessageQueueEntryState State
        {
            get
            {
                // Stored as the enum's integer value; reading it while the column is null throws
                // from the conversion in GetInt32.
                return (MessageQueueEntryState)this.GetInt32(RequestField.State);
            }

            private set
            {
                this.SetInt32(RequestField.State, (int)value);
            }
        }

        internal DateTime? StartDate
        {
            get
            {
                return this.GetDateTime(RequestField.StartDate);
            }

            private set
            {
                this.SetDateTime(RequestField.StartDate, value);
            }
        }

        internal DateTime? EndDate
        {
            get
            {
                return this.GetDateTime(RequestField.EndDate);
            }
            private set
            {
                this.SetDateTime(RequestField.EndDate, value);
            }
        }

        internal int? ErrorCode
        {
            get
            {
                // Unlike the other int getters this one checks for null first, so a row without an
                // error code yields null instead of throwing; setting null stores DBNull.
                return this.GetNullableInt32(RequestField.ErrorCode);
            }

            private set
            {
                this.SetInt32(RequestField.ErrorCode, value);
            }
        }

        internal string Result
        {
            get
            {
                return this.GetString(RequestField.Result);
            }
            set
            {
                this.SetString(RequestField.Result, value, allowNull: true);
            }
        }

        internal string ObjectType
        {
            get
            {
                return this.GetString(RequestField.ObjectType);
            }
            set
            {
                this.SetString(RequestField.ObjectType, value, allowNull: true);
            }
        }

        internal string ObjectKey
        {
            get
            {
                return this.GetString(RequestField.ObjectKey);
            }
            set
            {
                this.SetString(RequestField.ObjectKey, value, allowNull: true);
            }
        }

        internal string ParentId
        {
            // Not set by the row defaults, so it reads null on an original request, while
            // RetryLater fills it with the Id of the chain's first request.
            get
            {
                return this.GetString(RequestField.ParentId);
            }
            private set
            {
                this.SetString(RequestField.ParentId, value, allowNull: false);
            }
        }

        internal int RetryNumber
        {
            get
            {
                return this.GetInt32(RequestField.RetryNumber);
            }
            private set
            {
                this.SetInt32(RequestField.RetryNumber, value);
            }
        }

        internal string CreationUser
        {
            get
            {
                return this.GetString(RequestField.CreationUser);
            }
            private set
            {
                this.SetString(RequestField.CreationUser, value, allowNull: true);
            }
        }

        internal DateTime CreationDate
        {
            get
            {
                return this.GetDateTime(RequestField.CreationDate).Value;
            }
            private set
            {
                this.SetDateTime(RequestField.CreationDate, value);
            }
        }

        internal string LastChangeUser
        {
            get
            {
                return this.GetString(RequestField.LastChangeUser);
            }
            set
            {
                this.SetString(RequestField.LastChangeUser, value, allowNull: true);
            }
        }

        internal DateTime LastChangeDate
        {
            get
            {
                return this.GetDateTime(RequestField.LastChangeDate).Value;
            }
            private set
            {
                this.SetDateTime(RequestField.LastChangeDate, value);
            }
        }

        internal string OwnerId
        {
            get
            {
                return this.GetString(RequestField.OwnerId);
            }

            set
            {
                this.SetString(RequestField.OwnerId, value, allowNull: false);
            }
        }

        private int LanguageId
        {
            // Parses RequestMetadata into a RequestMetadata object; when that yields null, the
            // current UI culture's LCID is used instead.
            get
            {
                var metadata = StringConvert.ToValue<RequestMetadata>(this.RequestMetadata);
                return metadata?.LanguageId ?? CultureInfo.CurrentUICulture.LCID;
            }
        }

        private string GetString(RequestField field)
        {
            // Field<string> turns a DBNull column into null, and GetDateTime does the same for
            // dates.
            return this.Row.Field<string>((int)field);
        }

        private DateTime? GetDateTime(RequestField field)
        {
            return this.Row.Field<DateTime?>((int)field);
        }

        private void SetDateTime(RequestField field, DateTime? value)
        {
            this.Row.SetField((int)field, value);
        }

        private int GetInt32(RequestField field)
        {
            // Convert.ToInt32 on DBNull throws InvalidCastException, so this getter suits only
            // columns known to be set, such as QueueId after the options constructor.
            return Convert.ToInt32(this.Row[(int)field], CultureInfo.InvariantCulture);
        }

        private void SetInt32(RequestField field, int? value)
        {
            // SetField stores a null value as DBNull, which is how ErrorCode is cleared.
            this.Row.SetField((int)field, value);
        }

        private void SetInt32(RequestField field, int value, int minValue, int maxValue)
        {
            // Clamps into [minValue, maxValue] before storing; with 1 and 99, a value of 120 is
            // stored as 99 and -5 as 1.
            this.SetInt32(field, Math.Min(Math.Max(value, minValue), maxValue));
        }

        private int? GetNullableInt32(RequestField field)
        {
            if (!this.Row.IsNull((int)field))
            {
                return this.GetInt32(field);
            }
            return null;
        }

        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(AsyncRequest));
    }
}
#pragma warning restore SA1649 // File name should match first type name
