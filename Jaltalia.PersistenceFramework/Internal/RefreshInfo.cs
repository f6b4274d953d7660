/*
 * Turns a refresh interval kind and count into a TimeSpan plus a never-refresh flag, then
 * registers the result with PersistenceInfo<TData>. The parameterless constructor means every ten
 * minutes.
 */
using System;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class RefreshInfo<TData> where TData : class, new()
    {
        internal RefreshInfo() : this(RefreshInterval.Minutes, 10)
        {
        }

        internal RefreshInfo(RefreshInterval intervalKind, int interval)
        {
            // Never still gets a one-day Interval below, so callers must check this flag rather
            // than the interval.
            MustNeverRefresh = intervalKind == RefreshInterval.Never;

            TimeSpan intervalSpan;

            // The count is used only by Hours, Minutes and Seconds; (Hours, 2) gives two hours.
            // The preset kinds ignore it.
            switch (intervalKind)
            {
                case RefreshInterval.Default:
                    intervalSpan = TimeSpan.FromMinutes(1.0);
                    break;

                case RefreshInterval.MasterDefault:
                    intervalSpan = TimeSpan.FromMinutes(10.0);
                    break;

                case RefreshInterval.SetupDefault:
                    intervalSpan = TimeSpan.FromHours(1.0);
                    break;

                case RefreshInterval.Never:
                    intervalSpan = TimeSpan.FromDays(1.0);
                    break;

                case RefreshInterval.Hours:
                    intervalSpan = TimeSpan.FromHours(interval);
                    break;

                case RefreshInterval.Minutes:
                    intervalSpan = TimeSpan.FromMinutes(interval);
                    break;

                case RefreshInterval.Seconds:
                    intervalSpan = TimeSpan.FromSeconds(interval);
                    break;

                // Any enum value not listed here throws instead of leaving the interval unset.
                default:
                    throw ExceptionBuilder.SwitchClauseDefaultError(intervalKind);
            }

            Interval = intervalSpan;

            PersistenceInfo<TData>.Add(this);
        }

        internal bool MustNeverRefresh { get; }

        internal TimeSpan Interval { get; }
    }
}
