/*
 * Class attribute setting how often a data holder is refreshed, as an interval kind plus a count
 * of at least 1. Interval reports 0 for kinds that carry no count, while RefreshInfo receives the
 * stored count.
 */
using System;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class RefreshIntervalAttribute : PersistenceFrameworkCoreAttribute
    {
        /// <summary>
        /// Raw count, never below 1 after construction.
        /// </summary>
        private readonly int interval;

        /// <summary>
        /// A kind without a count defaults to 1.
        /// </summary>
        public RefreshIntervalAttribute(RefreshInterval intervalKind) :
            this(intervalKind, 1)
        { }

        public RefreshIntervalAttribute(RefreshInterval intervalKind, int interval)
        {
            this.IntervalKind = intervalKind;
            // Zero or negative counts become 1; for example 0 or -5 are stored as 1, while 3 stays
            // 3.
            this.interval = interval <= 0 ? 1 : interval;
        }

        public RefreshInterval IntervalKind
        {
            get;
        }

        public int Interval
        {
            get
            {
                // Default, Never, SetupDefault and MasterDefault report 0; for example (Never, 5)
                // gives Interval 0 although the field holds 5.
                switch (this.IntervalKind)
                {
                    case RefreshInterval.Default:
                    case RefreshInterval.Never:
                    case RefreshInterval.SetupDefault:
                    case RefreshInterval.MasterDefault:
                        return 0;

                    default:
                        return this.interval;
                }
            }
        }

        [Obsolete("PDev: wird nicht mehr unterstützt")]
        public bool RefreshOnLock
        {
            get; set;
        }

        internal sealed override void CreatePersistenceFrameworkInfo(Type dataType, Type? entityType)
        {
            if (entityType != null)
            {
                throw AttributeValidOnlyForDataHolder(entityType);
            }

            // Passes the raw field rather than Interval, so kinds that report 0 still hand over
            // the stored count.
            CreateInstance(typeof(RefreshInfo<>).MakeGenericType(dataType), this.IntervalKind, this.interval);
        }
    }
}
