/*
 * Holds one tracking entry as a snapshot taken at construction: machine id, current state name,
 * message, creation time, kind, category, extra info and the user principal name are fixed then
 * and never change. Machine and application names are not stored but read from the environment on
 * each access. A property bag for extra data is created only when first requested.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Jaltalia.Collections.Generic;
using Jaltalia.Diagnostics;
using Jaltalia.Security;
using Jaltalia.Workflow.Persistence;

namespace Jaltalia.Workflow.Tracking
{
    /// <summary>
    /// Shows the machine id, state name and message in the debugger instead of the type name.
    /// </summary>
    [DebuggerDisplay("StateMachine {" + nameof(StateMachineId) + "} (Status {" + nameof(CurrentStateName) + "}): {" + nameof(Message) + "}")]
    public sealed class TrackingRecord
    {
        private PropertyBag? properties;

        internal TrackingRecord(IStateMachineInstance stateMachine, [System.ComponentModel.Localizable(false)] string message, KindOfTracking kindOfTracking, TrackingCategory trackingCategory, string? info)
        {
            StateMachineId = stateMachine.Id;
            CurrentStateName = stateMachine.CurrentStateName;
            Message = message;
            CreationDate = EnvironmentHelper.Now;
            KindOfTracking = kindOfTracking;
            TrackingCategory = trackingCategory;
            Info = info;
            // The user is captured when the record is created, not when it is later read from the
            // queue.
            UserPrincipalName = PermissionContext.UserPrincipalNameWithHost;
        }

        public long StateMachineId { get; }
        public string CurrentStateName { get; }
        public string Message { get; }
        public KindOfTracking KindOfTracking { get; }

        public string UserPrincipalName { get; }
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public string FullMachineName => EnvironmentHelper.FullMachineName;
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public string ApplicationName => EnvironmentHelper.ApplicationName;
        public DateTime CreationDate { get; }

        public TrackingCategory TrackingCategory { get; }
        public string? Info { get; }

        /// <summary>
        /// LazyInitializer creates the bag on the first read, and concurrent first reads all end up
        /// with the same stored instance.
        /// </summary>
        public PropertyBag Properties => LazyInitializer.EnsureInitialized(ref properties)!;
    }
}
