/*
 * Base description of a member of TData. It keeps the checked member name, combines the subclass's
 * read-only rule with the table-wide flag, resolves a localized display name from candidate keys,
 * and builds the standard null and out-of-range exceptions labelled with that display name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Reflection;
using Jaltalia.PersistenceFramework.Validation;

namespace Jaltalia.PersistenceFramework.Internal
{
    public abstract class MemberInformation<TData> : IMemberInfoInternal, IMemberInfo where TData : class, new()
    {
        private readonly string memberName;
        public abstract Type MemberType { get; }
        internal MemberInformation(string memberName)
        {
            this.memberName = Check.Argument(memberName, nameof(memberName));
        }
        public string DisplayName => GetCultureSpecificName(CultureInfo.CurrentUICulture);
        public string MemberName => memberName;
        /// <summary>
        /// Read-only when either the member itself or the whole TData type is read-only.
        /// </summary>
        public bool IsReadOnly => GetReadOnly() || PersistenceInfo<TData>.IsReadOnly;
        IEnumerable<(Assembly, string, string)> IMemberInfoInternal.NamesForLocalization => NamesForLocalization;
        internal virtual IEnumerable<(Assembly, string, string)> NamesForLocalization
        {
            get
            {
                yield return (typeof(TData).Assembly, typeof(TData).FullName, MemberName);
                yield return (typeof(TData).Assembly, null, MemberName);
            }
        }

        /// <summary>
        /// Falls back to the plain member name when no candidate yields a display name.
        /// </summary>
        public string GetCultureSpecificName(CultureInfo cultureInfo)
		    => Globalization.DisplayNames.TryGetDisplayName(cultureInfo, NamesForLocalization) ?? memberName;

		internal abstract bool GetReadOnly();
        /// <summary>
        /// Each builder labels its exception with the display name for the current UI culture.
        /// </summary>
        public Exception ValueIsNull() => ExceptionBuilder.NoNullAllowed(DisplayName);
        
        public Exception ValueTooBig(object value) => ExceptionBuilder.DataOutOfRange(InternalErrors.ValueTooBig, value, DisplayName);
		internal Exception ValueTooLong(object value) => ExceptionBuilder.DataOutOfRange(InternalErrors.ValueTooLong, value, DisplayName);
		public Exception ValueTooSmall(object value) => ExceptionBuilder.DataOutOfRange(InternalErrors.ValueTooSmall, value, DisplayName);
    }
}
