/*
 * Base for business entities, covering change notification, lazy validation for IDataErrorInfo and
 * DataChanged routing to the aggregate root. FireMemberChanging raises PropertyChanging and then
 * MemberChanging. FireMemberChanged notifies references, raises MemberChanged and then
 * PropertyChanged, notifies dependent entity properties and lets DataChanged bubble up to the
 * aggregate root. The validationNeeded flag marks captured errors as stale, and CaptureErrorInfo
 * revalidates only when it is set. The changingMember field holds the member whose notification is
 * running, so changes made by handlers during it don't mark validation as needed by themselves.
 */
using Jaltalia.ComponentModel;
using Jaltalia.Diagnostics;
using Jaltalia.Globalization;
using Jaltalia.PersistenceFramework.Validation;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Annotations = Jaltalia.Annotations;

namespace Jaltalia.PersistenceFramework.Internal
{
    public abstract class BusinessEntityBase
        : IDataErrorInfo, INotifyMemberChanging, INotifyPropertyChanging,
        INotifyMemberChanged, INotifyPropertyChanged
    {
        internal const string IsReadOnlyPropName = "IsReadOnly";
        internal const string RowStatePropName = "RowState";
        internal const string EditingUserPropName = nameof(IBusinessEntity.EditingUser);

        /// <summary>
        /// Newline characters trimmed from the end of a joined multi-error message.
        /// </summary>
        private static readonly char[] trimCharacters = Environment.NewLine.ToCharArray();
        private EventHandler dataChanged;
        /// <summary>
        /// Member whose change notification is running, or null when none is.
        /// </summary>
        private IMemberInfo changingMember;
        /// <summary>
        /// Starts false, so IDataErrorInfo sees no errors until a change, ClearCapturedErrors or
        /// FireValidationEvent(true) sets it, unless a derived class overrides ValidationNeeded.
        /// </summary>
        private bool validationNeeded;

        internal abstract IDataContextHelper Helper { get; }

        [Bindable(false)]
        [Browsable(false)]
        public abstract bool IsContextDisposed { get; }

        internal abstract String KeyDisplay { get; }
        internal abstract DataRowState GetRowState();
        internal abstract bool TryValidate(EntityValidationAction action, bool shouldValidateReadOnlyProperties, [MaybeNullWhen(true)][NotNullWhen(false)] out IDictionary<String, IImmutableList<Exception>> errors);
        internal abstract bool TryValidateAggregate(EntityValidationAction action, bool shouldValidateReadOnlyProperties, [MaybeNullWhen(true)][NotNullWhen(false)] out IDictionary<IBusinessEntity, IDictionary<String, IImmutableList<Exception>>> errors);
        internal abstract void NotifyEntityProps(IMemberInfo memberInfo);
        internal abstract void NotifyReferences(IMemberInfo memberInfo);
        internal abstract void NotifyReferences(IEnumerable<IMemberInfo> memberInfos);
        internal abstract bool SuppressPropertyChangedEvent { get; }
        internal abstract bool InternalBeginEdit(bool throwOnError, out ChangeLogEntry changeLogEntry);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract void CancelEdit();

        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract void EndEdit();

        internal BusinessEntityBase()
        {
        }

        internal bool CaptureErrorInfo()
        {
            // Validation runs only when enabled and something changed since the last capture;
            // otherwise the earlier CapturedErrors are reused.
            if (FrameworkConfig.EnableDataErrorInfo && ValidationNeeded)
            {
                // Validates as CommittingEntity and skips read-only properties; the result is
                // ignored because errors is null on success, which clears the captured errors.
                TryValidate(EntityValidationAction.CommittingEntity, false, out IDictionary<string, IImmutableList<Exception>> errors);
                CapturedErrors = errors;
                validationNeeded = false;
                // Passes false so the flag just cleared is not set again by the base
                // implementation.
                FireValidationEvent(false);
            }

            return !CapturedErrors.IsNullOrEmpty();
        }

        private void ClearCapturedErrors()
        {
            // Marks errors stale so the next IDataErrorInfo read revalidates; the validation event
            // is raised only when there were captured errors to drop.
            validationNeeded = true;
            bool e = CapturedErrors != null;
            CapturedErrors = null;
            if (e)
            {
                //Validation errors have changed
                FireValidationEvent();
            }
        }

        private string CreateErrorMessage(IDictionary<string, IImmutableList<Exception>> errors)
        {
            // Errors under the empty key belong to the entity as a whole; without them, errors for
            // two properties give a message formatted with DisplayName and 2.
            if (!errors.TryGetValue(String.Empty, out IImmutableList<Exception> el))
            {
                return InternalErrors.PropertyErrorInEntity.FormatWith(DisplayName, errors.Count);
            }

            return CreateErrorMessage(el);
        }

        private static string CreateErrorMessage(IImmutableList<Exception> errors)
        {
            if (errors.Count == 0)
            {
                return Empty.String;
            }
            else if (errors.Count == 1)
            {
                return errors[0].Message;
            }
            else
            {
                StringBuilder sb = new StringBuilder(256);
                foreach (Exception e in errors)
                {
                    sb.AppendLine(e.Message);
                }
                // Each message sits on its own line; the trailing newline is removed.
                return sb.ToString().TrimEnd(trimCharacters);
            }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual IAggregateRoot AggregateRoot => this as IAggregateRoot;

        internal IDictionary<String, IImmutableList<Exception>> CapturedErrors { get; private set; }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual String DisplayName => DisplayNames.GetDisplayName(GetType(), CultureInfo.CurrentUICulture) + " " + KeyDisplay;

        internal virtual bool ValidationNeeded => validationNeeded;

        /// <summary>
        /// The base implementation only sets the flag when forceValidation is true; derived classes
        /// can override it.
        /// </summary>
        internal virtual void FireValidationEvent(bool forceValidation = false)
        {
            validationNeeded |= forceValidation;
        }

        public virtual String GetCultureSpecificName(CultureInfo cultureInfo)
        {
            return DisplayNames.GetDisplayName(GetType(), cultureInfo);
        }

        public void Validate(EntityValidationAction action)
        {
            // This public overload validates read-only properties too.
            if (!TryValidate(action, out IDictionary<string, IImmutableList<Exception>> errors))
            {
                // Exceptions from every member are gathered and flattened into one
                // AggregateException with the combined message.
                AggregateException ex = new AggregateException(CreateErrorMessage(errors),
                    errors.Values.SelectMany(error => error)).Flatten();
                // If the error dictionary held only empty lists, nothing is thrown.
                if (ex.InnerExceptions.Count == 0)
                {
                    return;
                }

                throw ex;
            }
        }

        public override String ToString()
        {
            try
            {
                // Non-fatal exceptions from DisplayName are caught so ToString does not throw
                // them; it falls back to the default object string, then the type name.
                return DisplayName;
            }
            catch (Exception e) when (!e.IsFatal())
            {
                return base.ToString() ?? GetType().FullName ?? String.Empty;
            }
        }

        public bool TryValidate(EntityValidationAction action, [MaybeNullWhen(true)][NotNullWhen(false)] out IDictionary<String, IImmutableList<Exception>> errors) => 
            TryValidate(action, true, out errors);

        public bool TryValidateAggregate(EntityValidationAction action, [MaybeNullWhen(true)][NotNullWhen(false)] out IDictionary<IBusinessEntity, IDictionary<String, IImmutableList<Exception>>> errors) =>
            TryValidateAggregate(action, true, out errors);

        public event EventHandler DataChanged
        {
            add
            {
                // Handlers are stored only on the aggregate root; on any other entity add and
                // remove forward to the root, so every entity of the aggregate shares the root's
                // handler list.
                if (AggregateRoot == (object)this)
                {
                    dataChanged += value;
                }
                else
                {
                    ((BusinessEntityBase)AggregateRoot).DataChanged += value;
                }
            }
            remove
            {
                if (AggregateRoot == (object)this)
                {
                    dataChanged -= value;
                }
                else
                {
                    ((BusinessEntityBase)AggregateRoot).DataChanged -= value;
                }
            }
        }

        public event EventHandler<MemberChangingEventArgs> MemberChanging;

        public event EventHandler<MemberChangedEventArgs> MemberChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        internal void FireDataChanged(bool validate)
        {
            // While suppressed, neither the flag nor DataChanged is touched.
            if (SuppressPropertyChangedEvent)
            {
                return;
            }
            // Marks validation only for changes made outside a running member notification.
            validationNeeded |= (validate && changingMember == null);
            if (AggregateRoot == (object)this)
            {
                OnDataChanged();
            }
            else
            {
                ((BusinessEntityBase)AggregateRoot).FireDataChanged(true);
            }
        }

        protected virtual void OnDataChanged()
        {
            dataChanged?.Invoke(this, EventArgs.Empty);
        }

        internal virtual void FireMemberChanged(IEnumerable<IMemberInfo> memberInfos)
        {
            Check.Argument(memberInfos, nameof(memberInfos));

            IMemberInfo notifyFirst = memberInfos.FirstOrDefault();
            // An empty sequence returns without any notification.
            if (notifyFirst == null)
            {
                return;
            }

            // The first member is recorded as changing so that changes made by handlers don't set
            // the validation flag themselves.
            IMemberInfo oldChangingMember = Interlocked.Exchange(ref changingMember, notifyFirst);
            try
            {
                NotifyReferences(memberInfos);
                // Sets the flag only for the outermost notification; isNeeded keeps that value.
                bool isNeeded = validationNeeded |= (oldChangingMember == null);
                List<MemberChangedEventArgs> args = memberInfos.Select(info => new MemberChangedEventArgs(info)).ToList();
                args.ForEach(OnMemberChanged);//Notify changes first (to avoid listening to extra events)
                // Reapplies the flag, since a MemberChanged handler reading IDataErrorInfo may
                // have cleared it through CaptureErrorInfo.
                validationNeeded |= isNeeded;
                // Restored before PropertyChanged, so changes made by those handlers count as
                // top-level changes.
                changingMember = oldChangingMember;
                args.ForEach(OnPropertyChanged);//Notify changes after all members have changed
                foreach (IMemberInfo memberInfo in memberInfos)
                {
                    NotifyEntityProps(memberInfo);
                }
                // Passes false because the flag was already handled above.
                FireDataChanged(false);
            }
            finally
            {
                // Restored even when a handler throws.
                changingMember = oldChangingMember;
            }
        }

        /// <summary>
        /// Notifies of a member or property change.
        /// </summary>
        internal virtual void FireMemberChanged(IMemberInfo memberInfo, bool validate)
        {
            // A null memberInfo keeps the current changing member and drops the captured errors
            // instead of naming one member.
            IMemberInfo oldChangingMember = Interlocked.Exchange(ref changingMember, memberInfo ?? changingMember);
            try
            {
                if (memberInfo == null)
                {
                    ClearCapturedErrors();
                }
                NotifyReferences(memberInfo);
                // Unlike the list overload, validate false leaves the flag unchanged.
                bool isNeeded = validationNeeded |= (validate && oldChangingMember == null);
                MemberChangedEventArgs args = new MemberChangedEventArgs(memberInfo);
                OnMemberChanged(args);//Notify change first (to avoid listening to extra events)
                validationNeeded |= isNeeded;
                changingMember = oldChangingMember;
                OnPropertyChanged(args);//Notify change after fields have changed
                NotifyEntityProps(memberInfo);
                FireDataChanged(false);
            }
            finally
            {
                changingMember = oldChangingMember;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Annotations.MayOmitBaseMethodCall()]
        public virtual void BeginEdit()
        {
        }

        internal void FireMemberChanging(MemberChangingEventArgs args)
        {
            OnPropertyChanging(args);
            OnMemberChanging(args);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void FirePropertyChanged([CallerMemberName] string propertyName = Empty.String)
        {
            FirePropertyChanged(true, propertyName);
        }

        protected internal void FirePropertyChanged(string propertyName, bool validate)
        {
            FirePropertyChanged(validate, propertyName);
        }

        protected internal virtual void FirePropertyChanged(bool validate, params string[] propertyNames)
        {
            // The flag is set only when validate is true and no member notification is running.
            validationNeeded |= (validate && changingMember == null);
            foreach (string propertyName in Check.ArgumentList(propertyNames, nameof(propertyNames)))
            {
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
            FireDataChanged(false);
        }

        protected virtual void OnPropertyChanging(PropertyChangingEventArgs args)
        {
            PropertyChanging?.Invoke(this, args);
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            if (SuppressPropertyChangedEvent)
            {
                return;
            }

            try
            {
                PropertyChanged?.Invoke(this, args);
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        protected virtual void OnMemberChanging(MemberChangingEventArgs args)
        {
            MemberChanging?.Invoke(this, args);
        }

        protected virtual void OnMemberChanged(MemberChangedEventArgs args)
        {
            MemberChanged?.Invoke(this, args);
        }

        String IDataErrorInfo.Error
        {
            get
            {
                // Revalidates lazily through CaptureErrorInfo and returns an empty string when
                // there are no errors.
                if (!CaptureErrorInfo())
                {
                    return Empty.String;
                }
                else
                {
                    return CreateErrorMessage(CapturedErrors);
                }
            }
        }

        String IDataErrorInfo.this[String columnName]
        {
            get
            {
                // Reports a column only when at least one of its errors is not one
                // ValidationManager.IsUserGuiltlessOf accepts; an empty list also yields an empty
                // string.
                if (CaptureErrorInfo()
                    && CapturedErrors.TryGetValue(columnName, out IImmutableList<Exception> errorsInfo)
                    && !errorsInfo.All(ValidationManager.IsUserGuiltlessOf))
                {
                    return CreateErrorMessage(errorsInfo);
                }
                else
                {
                    return Empty.String;
                }
            }
        }
    }
}
