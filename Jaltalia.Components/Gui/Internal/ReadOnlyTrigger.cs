/*
 * Applies read-only state to bound controls and to nested editable lists for the current item of a
 * binding source. The constructor subscribes to the data-change events of the list and the current
 * entity, re-raising them as StateChanged, and caches the member sets that do not change between
 * calls: all members, list-typed members and members denied by edit permission. Execute either
 * locks everything, when the current entity or the list is read-only, or computes the read-only
 * member set and applies it. Dispose detaches the handlers and throws if called while Execute is
 * running.
 */
namespace Jaltalia.Gui.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Jaltalia;
    using Jaltalia.Internal;
    using Jaltalia.Reflection;
    using Jaltalia.Security;

    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed")]
    internal sealed class ReadOnlyTrigger : IReadOnlyTrigger
    {
        private readonly IGuiEditable current;
        private readonly IGuiEditableList list;
        private readonly IEnumerable<IMemberInfo> allMemberInfoItems;
        private readonly IEnumerable<IMemberInfo> allListMemberInfoItems;
        private readonly IEnumerable<IMemberInfo> permissionDeniedMembers;
        private readonly IEnumerable<IMemberInfo> alwaysReadOnlyMembers;
        private IEnumerable<IControlInfo> controlInfoItems;
        private bool isDisposed;
        /// <summary>
        /// Tracks whether Execute is in progress; IsExecuting and Dispose read its busy state.
        /// </summary>
        private readonly ReentrancyMonitor executeMonitor = new ReentrancyMonitor();
        private static readonly IEnumerable<IMemberInfo> zeroMembers = Array.Empty<IMemberInfo>();

        internal ReadOnlyTrigger(IBindingSource bindingSource, ICollection<IControlInfo> controlInfoItems)
        {
            if (bindingSource == null)
                throw new ArgumentNullException(nameof(bindingSource));

            // Either cast may give null, which later steps treat as having no list or no current
            // entity.
            this.list = bindingSource.RealList as IGuiEditableList;
            this.current = bindingSource.Current as IGuiEditable;

            if (this.list != null)
            {
                this.list.DataChanged += this.DataChanged;
            }
            if (this.current != null)
            {
                this.current.DataChanged += this.DataChanged;
            }

            this.controlInfoItems = controlInfoItems ?? throw new ArgumentNullException(nameof(controlInfoItems));

            if (this.current != null)
            {
                this.allMemberInfoItems = this.current.GetAllMembers();
                this.allListMemberInfoItems = this.allMemberInfoItems.Where(info => typeof(IGuiEditableList).IsAssignableFrom(info.MemberType)).ToList();
                // Permission is checked once, here, against the entity type rather than the
                // instance. Example: allowed properties {"Name"} with members Name and Age denies
                // Age; a null allowed set with permission granted denies nothing.
                if (!PermissionContext.HasEntityPermission(this.current.GetType(), EntityPermission.Edit, out var allowedProperties))
                {
                    // Only plain members and single-valued references are kept, so collection
                    // references are never in the denied set.
                    this.permissionDeniedMembers = this.allMemberInfoItems.Where(IsSingleMemberInfo).ToList();
                }
                else if (allowedProperties == null)
                {
                    this.permissionDeniedMembers = zeroMembers;
                }
                else
                {
                    this.permissionDeniedMembers = this.allMemberInfoItems.Where(IsSingleMemberInfo).Where(member => !allowedProperties.Contains(member.MemberName)).ToList();
                }

                // Left as a deferred query, so IsReadOnly is read again each time the set is
                // enumerated.
                this.alwaysReadOnlyMembers = this.allMemberInfoItems.Where(member => member.IsReadOnly);
            }
            else
            {
                this.allMemberInfoItems = this.permissionDeniedMembers = this.alwaysReadOnlyMembers = this.allListMemberInfoItems = zeroMembers;
            }
        }

        private static bool IsSingleMemberInfo(IMemberInfo member)
        {
            return !(member is IReferenceMemberInfo refMember) || refMember.IsSingle;
        }

        public void Execute()
        {
            this.CheckDisposed();

            using (this.executeMonitor.Enter())
            {
                // A null current entity counts as read-only, so this branch also covers a source
                // without an editable current item.
                if (this.IsCurrentReadOnlyInGui || this.IsListReadOnlyInGui)
                {
                    // Each loaded nested list is set read-only if its member is list-typed and
                    // writable otherwise, then every simple control is locked.
                    this.UpdateReferencesReadOnly(this.allListMemberInfoItems);
                    this.SetSimpleControlsReadOnly();
                }
                else
                {
                    var newReadOnlyMembers = this.GetNewReadOnlyMembers();
                    this.UpdateReferencesReadOnly(newReadOnlyMembers);
                    this.UpdateSimpleControlsReadOnly(newReadOnlyMembers);
                }

                // Runs on both paths: complex-bound controls follow the read-only state of the
                // list, not that of the current item.
                this.UpdateListControlsReadOnly();
            }
        }

        public bool IsExecuting => this.executeMonitor.IsBusy;

        /// <summary>
        /// Edit permission is not part of this check; denied permission only marks the members
        /// collected in permissionDeniedMembers.
        /// </summary>
        private bool IsCurrentReadOnlyInGui => this.current == null || this.current.IsReadOnly || ReadOnlyControllerManager.IsReadOnly(this.current);

        private bool IsListReadOnlyInGui => this.list?.IsReadOnlyInGui ?? false;

        private void UpdateReferencesReadOnly(IEnumerable<IMemberInfo> newReadOnlyMembers)
        {
            foreach (var memberInfo in this.allMemberInfoItems.OfType<IMemberInfo>())
            {
                var list = this.GetList(memberInfo);
                if (list != null)
                {
                    // The flag is written on every reachable list, so lists no longer in the set
                    // are switched back to writable.
                    list.IsReadOnlyInGui = newReadOnlyMembers.Contains(memberInfo);
                }
            }
        }

        private void UpdateSimpleControlsReadOnly(ISet<IMemberInfo> readOnlyMembers)
        {
            // HINT: ReadOnly Simple Controls auf IsReadOnly=true bzw. Writable auf IsReadOnly=false setzen

            foreach (var controlInfo in this.SimpleControlInfoItems)
            {
                // Matching is by name, not member identity: a control bound to "Name" becomes
                // read-only when any read-only member is named "Name".
                controlInfo.IsReadOnly = readOnlyMembers.Any(memberInfo => memberInfo.MemberName == controlInfo.MemberName);
            }
        }

        private void SetSimpleControlsReadOnly()
        {
            // HINT: Alle Simple Controls auf IsReadOnly = true setzen

            foreach (var controlInfo in this.SimpleControlInfoItems)
            {
                controlInfo.IsReadOnly = true;
            }
        }

        private void UpdateListControlsReadOnly()
        {
            // HINT: CurrentList-bezogene Controls auf IsReadOnly=ListIsReadOnly setzen

            if (this.list != null)
            {
                foreach (var controlInfo in this.ComplexControlInfoItems)
                {
                    // Only when the source has a list; without one, complex controls keep their
                    // current state.
                    controlInfo.IsReadOnly = this.IsListReadOnlyInGui;
                }
            }
        }

        private IEnumerable<IControlInfo> ComplexControlInfoItems => this.controlInfoItems.Where(controlInfo => controlInfo.DataBindingType == DataBindingType.Complex);

        private IEnumerable<IControlInfo> SimpleControlInfoItems => this.controlInfoItems.Where(controlInfo => controlInfo.DataBindingType == DataBindingType.Simple);

        /// <summary>
        /// Returns null when there is no current entity, when a reference is not yet loaded, or
        /// when a non-reference member is not list-typed, so a reference is never loaded by this
        /// call; otherwise reads the member by name and keeps the value only if it is an editable
        /// list.
        /// </summary>
        internal IGuiEditableList GetList(IMemberInfo memberInfo)
        {
            if (this.current == null)
                return null;

            // HINT: Wenn 1:n-Navigation, dann Liste nur anfragen, wenn sie bereits geladen ist
            if (memberInfo is IReferenceMemberInfo refMemberInfo && !refMemberInfo.IsReferenceLoaded(this.current))
                return null;

            if (!(memberInfo is IReferenceMemberInfo) && !typeof(IGuiEditableList).IsAssignableFrom(memberInfo.MemberType))
                return null;

            var memberName = memberInfo.MemberName;
            if (memberInfo is IReferenceMemberInfo r && r.IsSingle)
            {
                // Single references are read through a companion property: member "Customer" is
                // read as "CustomerBinding".
                memberName += "Binding";
            }

            return this.current?.GetPropertyValue<object>(memberName) as IGuiEditableList;
        }

        private ISet<IMemberInfo> GetNewReadOnlyMembers()
        {
            if (this.current == null)
                return ImmutableHashSet<IMemberInfo>.Empty;

            // Starts from a new set holding the entity's own and controller-supplied read-only
            // properties, then adds the cached permission-denied and always-read-only members.
            var hash = this.current.GetReadOnlyPropertiesCore();
            hash.UnionWith(this.permissionDeniedMembers);
            hash.UnionWith(this.alwaysReadOnlyMembers);
            return hash;
        }

        public event EventHandler StateChanged;

        private void DataChanged(object sender, EventArgs e)
        {
            if (this.isDisposed)
                return;

            this.StateChanged?.Invoke(this, e);
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "executeMonitor", Justification = "ReentrancyMonitor implementiert Disposable nur zur Referenzzählung")]
        public void Dispose()
        {
            // Disposing while Execute is still running throws instead of detaching handlers in the
            // middle of a run.
            if (this.executeMonitor.IsBusy)
            {
                throw new InvalidOperationException(ComponentErrors.ReadOnlyTriggerDisposedWhileExecuting);
            }

            if (this.list != null)
            {
                this.list.DataChanged -= this.DataChanged;
            }

            if (this.current != null)
            {
                this.current.DataChanged -= this.DataChanged;
            }

            // Drops the control references; any later Execute throws through CheckDisposed.
            this.controlInfoItems = null;
            this.isDisposed = true;
        }

        private void CheckDisposed()
        {
            if (this.isDisposed)
                throw new ObjectDisposedException(this.GetType().Name);
        }
    }
}
