/*
 * Builds the exceptions the persistence framework throws, mostly by filling localized message
 * templates with entity display names and keys, and passes simple cases on to
 * BasicExceptionBuilder. Entity-related messages go through FormatEntity, which resolves the
 * type's display name via GetEntityTypeDisplayName and substitutes EntityKey.Unknown for a null
 * key. Commit failures take a separate path: CommitFailed looks up the failing row's display name,
 * lets the optional CommitExceptionMessage hook supply the text, and otherwise derives the text
 * from the update kind. Primary-key messages can be rewritten by revisers that are registered per
 * data type in a shared concurrent dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Globalization;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class ExceptionBuilder
    {
        /// <summary>
        /// Used only in CommitFailed, to record errors raised while building a commit message so
        /// that such an error does not replace the database exception.
        /// </summary>
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(ExceptionBuilder));

        /// <summary>
        /// Maps a data type's runtime type handle to its message reviser.
        /// RegisterPrimaryKeyViolationReviser fills it and PrimaryKeyViolation reads it, possibly
        /// from different threads, hence the concurrent dictionary.
        /// </summary>
        private static readonly ConcurrentDictionary<RuntimeTypeHandle, IPrimaryKeyViolationMessageReviser> primaryKeyViolationMessageRevisers =
            new ConcurrentDictionary<RuntimeTypeHandle, IPrimaryKeyViolationMessageReviser>();

        /// <summary>
        /// SetSource stores the entity type name and the key text in each inner exception's Data
        /// dictionary under these keys. They are public so that handlers can read the values back.
        /// </summary>
        public const string EntityTypeName = "EntityTypeName";
        public const string EntityKeyName = "EntityKey";

        private static string Format(string reason, params object[] parameters)
        {
            return BasicExceptionBuilder.Format(reason, parameters);
        }

        /// <summary>
        /// Builds the commit-failure text in three steps. Non-empty text from the
        /// CommitExceptionMessage hook wins. Otherwise a concurrency exception gets the insert,
        /// update or delete template filled with the display name, and any other exception keeps
        /// its own message. An UpdateKind outside those three cases throws here, and CommitFailed
        /// catches that.
        /// </summary>
        private static string Format(JaltaliaDbException exception, string displayName)
        {
            // With no hook set, the null-conditional call yields null instead of throwing, and the
            // check below then falls through to the built-in texts.
            var message = CommitExceptionMessage?.Invoke(exception, displayName);
            if (!message.IsNullOrEmpty()) return message;

            return exception is JaltaliaDbConcurrencyException
                ? Format(exception.Record.UpdateKind switch
                {
                    UpdateKind.Insert => InternalErrors.InsertFailed,
                    UpdateKind.Update => InternalErrors.UpdateFailed,
                    UpdateKind.Delete => InternalErrors.DeleteFailed,
                    _ => throw ExceptionBuilder.SwitchClauseDefaultError(exception.Record.UpdateKind)
                }, displayName)
                : exception.Message;
        }

        /// <summary>
        /// The first template argument is the entity type's display name and the second is the key
        /// text; a null key prints as EntityKey.Unknown.
        /// </summary>
        private static string FormatEntity<TEntity>(string formatString, EntityKey key)
            where TEntity : class, IBusinessEntity
        {
            return Format(formatString, GetEntityTypeDisplayName(typeof(TEntity)), (key ?? EntityKey.Unknown).ToString());
        }

        /// <summary>
        /// Optional hook that receives the database exception and the row's display name and
        /// returns the commit error text. Returning null or empty keeps the built-in message.
        /// </summary>
        public static Func<JaltaliaDbException, string, string> CommitExceptionMessage { get; set; }

        #region Common build-in exceptions

        internal static Exception ArgumentNull(string argName)
        {
            return BasicExceptionBuilder.ArgumentNull(argName);
        }

        internal static Exception ArgumentNull(string argName, string reason, params object[] parameters)
        {
            return BasicExceptionBuilder.ArgumentNull(argName, reason, parameters);
        }

        /// <summary>
        /// Returns a wrapped copy of the database exception instead of throwing it. When a display
        /// name is found, the copy carries the formatted message; otherwise it is a plain clone. If
        /// the lookup, the hook or the formatting throws, the error is logged and the plain clone
        /// is returned.
        /// </summary>
        internal static Exception CommitFailed(JaltaliaDbException exception)
        {
            try
            {
                return exception.Record.TryGetDisplayName(out var displayName)
                    ? exception.WrapWithMessage(Format(exception, displayName))
                    : exception.WrapWithClone();
            }
            catch (Exception e)
            {
                logger.Error(nameof(CommitFailed), e);
                return exception.WrapWithClone();
            }
        }

        /// <summary>
        /// Succeeds only when the record is non-null, is not the Empty instance, and the cached
        /// table for its table name finds a display name for the record's key values. The
        /// &amp;&amp; checks short-circuit in that order, so DataCache is never queried for a null
        /// or Empty record.
        /// </summary>
        public static bool TryGetDisplayName(this UpdateRecordInformation updateRecord, [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)][System.Diagnostics.CodeAnalysis.NotNullWhen(true)]out string displayName)
        {
            if (updateRecord != null
                && updateRecord != UpdateRecordInformation.Empty
                && DataCache.GetTable(updateRecord.Table.ToString()).TryGetDisplayName(out displayName, updateRecord.Key.ToArray()))
            {
                return true;
            }

            // Needed because the short-circuited paths never assign the out parameter. It also
            // discards anything the table lookup wrote before it returned false.
            displayName = null;
            return false;
        }

        internal static string GetEntityTypeDisplayName(Type type)
        {
            // Under a unit test run or an attached debugger, business entity types get their table
            // identifier appended. For example, display name Order with identifier ORD becomes
            // "Order (ORD)". Other runs show only the localized name.
            var displayName = DisplayNames.GetDisplayName(type, CultureInfo.CurrentUICulture);

            if (EnvironmentHelper.IsUnitTestRunning || EnvironmentHelper.IsDebuggerPresent)
            {
                if (typeof(IBusinessEntity).IsAssignableFrom(type))
                {
                    // ReSharper disable once PossibleNullReferenceException
                    displayName += $" ({DataContextHelper.GetHelper(type).TableIdentifier.Identifier})";
                }
            }

            return displayName;
        }

        /// <summary>
        /// When no table is cached under tableId, the database field names are returned unchanged.
        /// </summary>
        public static IEnumerable<string> GetColumnDisplayNames(string tableId, IEnumerable<string> databaseFieldNames)
        {
            return DataCache.TryGetTable(tableId)?.GetColumnDisplayNames(databaseFieldNames) ?? databaseFieldNames;
        }

        /// <summary>
        /// The display name is used both as the disposed object's name and as the first template
        /// argument, with the context as the second.
        /// </summary>
        internal static Exception ContextDisposed(string displayName, DataContextBase context)
        {
            return new ObjectDisposedException(displayName, Format(InternalErrors.ContextDisposed, displayName, context));
        }

        internal static Exception ContextSwitchNotAllowed<TEntity>(EntityKey key)
            where TEntity : class, IBusinessEntity
        {
            return new RowNotInTableException(FormatEntity<TEntity>(InternalErrors.ContextSwitchNotPossible, key));
        }

        internal static InvalidOperationException ContextMissing()
        {
            return new InvalidOperationException(InternalErrors.ContextMissing);
        }

        internal static Exception DataOutOfRange(string reason, params object[] parameters)
        {
            return BasicExceptionBuilder.DataOutOfRange(reason, parameters);
        }

        internal static Exception DeletedRowInaccessible<TEntity>(EntityKey key)
            where TEntity : class, IBusinessEntity
        {
            return new DeletedRowInaccessibleException(FormatEntity<TEntity>(InternalErrors.DeletedRowInaccessible, key));
        }

        /// <summary>
        /// Same message as the overload above, followed by the missing-row hint formatted with the
        /// wasLoaded flag.
        /// </summary>
        internal static Exception DeletedRowInaccessible<TEntity>(EntityKey key, bool wasLoaded)
            where TEntity : class, IBusinessEntity
        {
            return new DeletedRowInaccessibleException(FormatEntity<TEntity>(InternalErrors.DeletedRowInaccessible, key)
                                                        + InternalErrors.MissingRowLoadedHint.FormatWith(wasLoaded));
        }

        internal static Exception DuplicateTable(TableIdentifier tableIdentifier)
        {
            // A duplicate table identifier is reported as framework misuse, with the identifier as
            // the template argument.
            return InvalidFrameworkUsage(InternalErrors.DuplicateTable, tableIdentifier);
        }

        internal static Exception EntityNotFound<TEntity>(EntityKey key)
            where TEntity : class, IBusinessEntity
        {
            return new RowNotInTableException(FormatEntity<TEntity>(InternalErrors.EntityNotFound, key));
        }

        internal static Exception EntityNotFound<TEntity>(EntityKey key, bool wasLoaded)
            where TEntity : class, IBusinessEntity
        {
            return new RowNotInTableException(FormatEntity<TEntity>(InternalErrors.EntityNotFound, key)
                + InternalErrors.MissingRowLoadedHint.FormatWith(wasLoaded));
        }

        /// <summary>
        /// Fills the same template as EntityNotFound&lt;TEntity&gt;, but reads the display name
        /// directly. It therefore never adds the table identifier suffix that FormatEntity adds
        /// under a debugger or test run.
        /// </summary>
        public static Exception EntityNotFound(Type entityType, EntityKey key)
        {
            return new RowNotInTableException(Format(InternalErrors.EntityNotFound, DisplayNames.GetDisplayName(entityType, CultureInfo.CurrentUICulture), (key ?? EntityKey.Unknown).ToString()));
        }

        /// <summary>
        /// With a debugger attached, the reference-specific template is used. Otherwise the result
        /// is identical to the public EntityNotFound(Type, EntityKey) overload.
        /// </summary>
        internal static Exception EntityReferenceNotFound<TEntity>(EntityKey key)
            where TEntity : class, IBusinessEntity
        {
            return EnvironmentHelper.IsDebuggerPresent
                ? new RowNotInTableException(FormatEntity<TEntity>(InternalErrors.EntityReferenceNotFound, key))
                : EntityNotFound(typeof(TEntity), key);
        }

        internal static ArgumentOutOfRangeException IndexOutOfRange(object value)
        {
            return BasicExceptionBuilder.IndexOutOfRange(value);
        }

        internal static ArgumentOutOfRangeException IndexOutOfRange(object value, string reason)
        {
            return BasicExceptionBuilder.IndexOutOfRange(value, reason);
        }

        internal static Exception InRowChangingEvent(string reason)
        {
            return new InRowChangingEventException(reason);
        }

        /// <summary>
        /// Picks the locked-context template when the list's context is locked. Both templates
        /// receive the action name and the list as arguments.
        /// </summary>
        internal static Exception InvalidListAction(string action, IBusinessEntityList list)
        {
            return InvalidOperation(list.IsContextLocked
                ? InternalErrors.InvalidListActionLocked
                : InternalErrors.InvalidListAction, action, list);
        }

        internal static Exception InvalidListItemInsert(IAggregateRoot aggregateRoot, IBusinessEntityList list, IBusinessEntity item)
        {
            return InvalidOperation(InternalErrors.InvalidListItemInsert, item, list, aggregateRoot);
        }

        internal static Exception InvalidArgumentValue(string argName, object value)
        {
            return BasicExceptionBuilder.InvalidArgumentValue(argName, value);
        }

        internal static Exception InvalidCast(Type fromType, Type toType)
        {
            return new InvalidCastException(Format(JaltaliaErrors.InvalidCast,
                TypeDisplayHelper.GetShortTypeName(fromType),
                TypeDisplayHelper.GetShortTypeName(toType)));
        }

        internal static Exception InvalidCast(Type fromType, Type toType, Exception innerException)
        {
            return new InvalidCastException(Format(JaltaliaErrors.InvalidCast,
                TypeDisplayHelper.GetShortTypeName(fromType),
                TypeDisplayHelper.GetShortTypeName(toType)),
                innerException);
        }

        internal static Exception InvalidContextOperation()
        {
            return InvalidOperation(InternalErrors.InvalidContextOperation);
        }

        internal static Exception InvalidEnumValue(string displayName, object value)
        {
            return BasicExceptionBuilder.InvalidEnumValue(displayName, value);
        }

        internal static Exception InvalidOperation()
        {
            return BasicExceptionBuilder.InvalidOperation();
        }

        internal static Exception InvalidOperation(string reason, params object[] parameters)
        {
            return BasicExceptionBuilder.InvalidOperation(reason, parameters);
        }

        internal static Exception InvalidOperation(Exception inner, string reason, params object[] parameters)
        {
            return BasicExceptionBuilder.InvalidOperation(inner, reason, parameters);
        }

        internal static Exception InvalidListOperation()
        {
            return InvalidOperation(InternalErrors.NotSupportedForMultilpeReferences);
        }

        internal static Exception InvalidSingleOperation()
        {
            return InvalidOperation(InternalErrors.NotSupportedForSingleReferences);
        }

        internal static Exception InvalidFrameworkUsage(string reason, params object[] parameters)
        {
            return new PersistenceFrameworkUsageException(Format(reason, parameters));
        }

        /// <summary>
        /// Names the parameter "key" and reports both part counts; for example, expected 2 and got
        /// 3 fill the template as 2 and 3.
        /// </summary>
        internal static Exception KeyLengthMismatch(int expected, int got)
        {
            return new ArgumentException(Format(InternalErrors.KeyLengthMismatch, expected, got), "key");
        }

        internal static Exception LockedContextState(DataContextState dataContextState)
        {
            return InvalidOperation(InternalErrors.LockedContextState, dataContextState.ToString());
        }

        /// <summary>
        /// lockInfo must not be null, and JaltaliaAssert enforces this. The null-conditional
        /// accesses only keep the message formatting itself from throwing first.
        /// </summary>
        public static Exception LockFailed(Locking.LockInfo lockInfo, IBusinessEntity entity)
        {
            return new Locking.LockFailedException(Format(InternalErrors.LockFailed,
                    lockInfo?.UserIdentifier, lockInfo?.Identifier, lockInfo?.ApplicationName))
            {
                LockInfo = JaltaliaAssert.IsNotNull(lockInfo, nameof(lockInfo)),
                Entity = entity
            };
        }

        /// <summary>
        /// Variant without LockInfo. The message names the entity by its trace string, so entity
        /// must not be null.
        /// </summary>
        internal static Exception LockFailed(IBusinessEntity entity)
        {
            return new Locking.LockFailedException(Format(InternalErrors.LockFailedInternal, entity.TraceString))
            {
                Entity = entity
            };
        }

        /// <summary>
        /// The limit shown comes from FrameworkConfig.MaxEntityLockCount, which loads its value
        /// from configuration on first access.
        /// </summary>
        internal static Exception LocksExceeded(System.Diagnostics.StackTrace stackTrace)
        {
            // ReSharper disable once HeapView.BoxingAllocation
            return new InvalidOperationException(Format(InternalErrors.LocksExceeded, FrameworkConfig.MaxEntityLockCount, stackTrace));
        }

        /// <summary>
        /// Reported as a missing member named "default .ctor" on the entity type's short name.
        /// </summary>
        internal static Exception MissingConstructor(Type entityType)
        {
            return new MissingMemberException(TypeDisplayHelper.GetShortTypeName(entityType), "default .ctor");
        }

        internal static Exception MissingInterface<IType>(Type entityType)
        {
            return new InvalidCastException(
                Format(InternalErrors.MissingInterface, TypeDisplayHelper.GetShortTypeName(typeof(IType)), TypeDisplayHelper.GetShortTypeName(entityType)));
        }

        internal static Exception MissingMember<T>(string memberName)
        {
            return new MissingMemberException(TypeDisplayHelper.GetShortTypeName(typeof(T)), memberName);
        }

        internal static Exception MissingMember(Type entityType, string memberName)
        {
            return new MissingMemberException(TypeDisplayHelper.GetShortTypeName(entityType), memberName);
        }

        public static Exception NoNullAllowed(string displayName)
        {
            return new NoNullAllowedException(Format(InternalErrors.MandatoryField, displayName));
        }

        internal static Exception NotSupported(string reason, params object[] parameters)
        {
            return BasicExceptionBuilder.NotSupported(reason, parameters);
        }

        internal static Exception NotSupported()
        {
            return BasicExceptionBuilder.NotSupported();
        }

        internal static Exception ObjectDisposed<T>()
        {
            return new ObjectDisposedException(typeof(T).GetShortTypeName());
        }

        internal static ArgumentOutOfRangeException OutOfRange(string argName, string reason, params object[] value)
        {
            return BasicExceptionBuilder.OutOfRange(argName, reason, value);
        }

        /// <summary>
        /// Registers TReviser for TData, keyed by type handle. The update delegate returns the
        /// existing reviser, so the first registration for a type stays and later calls for that
        /// type have no effect. Under concurrent first calls the factory may run more than once,
        /// but only one instance is stored.
        /// </summary>
        public static void RegisterPrimaryKeyViolationReviser<TData, TReviser>()
            where TData : class
            where TReviser : IPrimaryKeyViolationMessageReviser, new()
        {
            primaryKeyViolationMessageRevisers
                .AddOrUpdate(typeof(TData).TypeHandle,
                    handle => new TReviser(),
                    (handle, reviser) => reviser);
        }

        /// <summary>
        /// Builds the message from the table identifier and the key text, then lets a registered
        /// reviser rewrite it. key must not be null, because ToString is called on it directly.
        /// </summary>
        internal static Exception PrimaryKeyViolation<TData>(EntityKey key) where TData : class, new()
        {
            var message = Format(InternalErrors.PrimaryKeyViolation, TableCache<TData>.Instance.Identifier.Identifier, key.ToString());
            if (primaryKeyViolationMessageRevisers.TryGetValue(typeof(TData).TypeHandle, out var reviser))
                message = reviser.Revise(message, key);
            return new ConstraintException(message);
        }

        internal static Exception ReadOnlyFieldException(string message, params object[] parameters)
        {
            return new ReadOnlyException(Format(message, parameters));
        }

        // ReSharper disable once ParameterTypeCanBeEnumerable.Global
        public static InvalidOperationException SwitchClauseDefaultError<T>(T value)
        {
            // The cast requires the shared builder to return an InvalidOperationException; any
            // other type surfaces here as an InvalidCastException.
            return (InvalidOperationException)BasicExceptionBuilder.SwitchClauseDefaultError(value);
        }

        internal static Exception SynchronizationLockFailed(string lockName)
        {
            return new SynchronizationLockException(Format(InternalErrors.SynchronizationLockFailed, lockName));
        }

        internal static Exception WrongAutoIncField(string field)
        {
            return InvalidOperation(InternalErrors.IllegalAutoIncField, field);
        }

        internal static Exception WrongBusinessObjectType<TExpected, TData>(Type entityType)
        {
            // A null entityType is shown as object, so formatting still succeeds.
            return new InvalidCastException(Format(InternalErrors.WrongBusinessObjectType,
                TypeDisplayHelper.GetShortTypeName(typeof(TExpected)),
                TypeDisplayHelper.GetShortTypeName(entityType ?? typeof(object)),
                TypeDisplayHelper.GetShortTypeName(typeof(TData))));
        }

        internal static Exception WrongXmlFormat<TData>(string xmlValue, string displayName)
        {
            // The template arguments are, in order: the display name, the XML text and the short
            // name of TData.
            return WrongXmlFormat(InternalErrors.WrongXmlFormat, displayName, xmlValue, TypeDisplayHelper.GetShortTypeName(typeof(TData)));
        }

        internal static Exception WrongXmlFormat(string reason, params object[] parameters)
        {
            return new FormatException(Format(reason, parameters));
        }

        /// <summary>
        /// Stamps every inner exception with the entity type's full name, the key text
        /// (EntityKey.Unknown when the key is null) and the trace string as Source. These values
        /// are computed once before the loop. The outer exception is returned as is for chaining,
        /// and source must not be null.
        /// </summary>
        internal static AggregateException SetSource(this AggregateException exception, IBusinessEntity source)
        {
            var entityTypeName = source.GetType().FullName;
            // ReSharper disable once PossibleNullReferenceException
            // ReSharper disable once AssignNullToNotNullAttribute
            var entityKey = (source.Key ?? EntityKey.Unknown).ToString();
            var traceString = source.TraceString;

            foreach (var inner in exception.InnerExceptions)
            {
                inner.Data[EntityTypeName] = entityTypeName;
                inner.Data[EntityKeyName] = entityKey;
                inner.Source = traceString;
            }

            return exception;
        }

        #endregion Common build-in exceptions
    }
}
