/*
 * Finds the controls under an owner that are data-bound, through a binding source with the same
 * view-model name, to members that resolve to effective-member information for TEntity. It groups
 * those controls per member into ControlMapping objects and keeps a reverse lookup from each
 * control to its member. It adds a "reset value" command to each such control's context menu,
 * enabled only while the current entity's value for that member is not its default. When the
 * current entity changes, it subscribes to the DataChanged events of the entity's default
 * entities. A change there queues one refresh that raises property-changed on the current entity
 * and adjusts every mapping's controls. User control proxies are scanned again once their handles
 * are created, and what they yield is merged in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using DevExpress.Utils.Menu;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Controls;

using Jaltalia.PersistenceFramework;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.Internal;
using Jaltalia.Reflection;
using Jaltalia.Windows.Forms.ComponentModel;
using Jaltalia.Windows.Forms.Drawing;
using Jaltalia.Windows.Forms.EntitySupport.Internal;
using Jaltalia.Windows.Forms.Threading.Tasks;
using Jaltalia.Diagnostics;
using DevExpress.XtraEditors;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    /// <summary>
    /// Unifies the handling of <see cref="IEffectiveMemberInfo"/>-bound controls.
    /// </summary>
    /// <typeparam name="TEntity">The common type of all <see cref="IMemberInfo"/> instances of the forms <see cref="BindingSource"/>.</typeparam>
    /// <remarks>
    /// Instances of this class are focused on instances of the given <paramref name="bindingSource"/> and
    /// on controls within the given <paramref name="owner"/> or its controls that are bound to this instances.
    /// </remarks>
    public sealed class EffectiveMemberControlManipulator<TEntity> : IDisposable
    where TEntity : class, IBusinessEntity
    {
        /// <summary>
        /// Holds one ControlMapping per member; further controls bound to the same member are added
        /// to that mapping instead of creating a new one.
        /// </summary>
        readonly IDictionary<IMemberInfo, ControlMapping<TEntity>> mappings;
        /// <summary>
        /// Maps each bound control back to its member so a context menu can find what to reset;
        /// each control appears at most once.
        /// </summary>
        readonly IDictionary<Control, IEffectiveMemberInfo<TEntity>> reverseMappings;
        /// <summary>
        /// Shared by every TextEdit context menu; the bar-manager fields below stay null when the
        /// owner has no BarManager field.
        /// </summary>
        readonly DXMenuItem resetValueMenuItem;
        readonly BarManager? barManager;
        readonly PopupMenu? popupMenu;
        readonly BarButtonItem? resetValueBarButtonItem;
        readonly Func<TEntity, IEnumerable<IBusinessEntity>> getDefaultEntities;
        /// <summary>
        /// Set by BeforeShowMenuCore and read by the click handler, which relies on the menu having
        /// been enabled only when this and the current entity were non-null.
        /// </summary>
        IEffectiveMemberInfo<TEntity>? selectedMember;
        /// <summary>
        /// Tracked by MouseEnter/MouseLeave because the bar popup's BeforePopup event does not say
        /// which control it was opened for.
        /// </summary>
        Control? selectedControl;
        /// <summary>
        /// Non-null while a refresh is queued, so that DataChanged events arriving in the meantime
        /// do not queue another.
        /// </summary>
        Task? handleDefaultEntityDataChangedTask;

        /// <summary>
        /// Null when there is no current item or when the current item is not a TEntity.
        /// </summary>
        TEntity? CurrentEntity => BindingSource.Current as TEntity;

        internal BindingSourceProxy BindingSource { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EffectiveMemberControlManipulator{TEntity}"/> class.
        /// </summary>
        /// <param name="owner">The owner of all controls that should be manipulated.</param>
        /// <param name="bindingSource">The <see cref="BindingSourceProxy"/> that provides access to the entities that should be manipulated.</param>
        /// <param name="getDefaultEntity">The delegate for retrieving the entity from which the default values should be taken.</param>
        /// <exception cref="ArgumentNullException"><paramref name="owner"/> or <paramref name="bindingSource"/> was <see langword="null"/>.</exception>
        public EffectiveMemberControlManipulator(Control owner, BindingSourceProxy bindingSource, Func<TEntity, IBusinessEntity> getDefaultEntity)
        : this(owner, bindingSource, entity => getDefaultEntity?.Invoke(entity) is { } defaultEntity ? new[] { defaultEntity } : Array.Empty<IBusinessEntity>()) {}

        readonly TaskScheduler scheduler = TaskHelper.CreateTaskScheduler();
        /// <summary>
        /// Receives every ControlMapping created by CreateMappings, including those whose controls
        /// were later merged into an existing mapping.
        /// </summary>
        readonly IList<IDisposable> toDispose = new List<IDisposable>();
        /// <summary>
        /// The entities whose DataChanged event is currently subscribed; DetachFromDefaultEntities
        /// unsubscribes them and empties the list.
        /// </summary>
        readonly IList<IBusinessEntity> defaultEntities = new List<IBusinessEntity>();
        internal FontCache FontCache { get; } = new FontCache();

        /// <summary>
        /// Initializes a new instance of the <see cref="EffectiveMemberControlManipulator{TEntity}"/> class.
        /// </summary>
        /// <param name="owner">The owner of all controls that should be manipulated.</param>
        /// <param name="bindingSource">The <see cref="BindingSourceProxy"/> that provides access to the entities that should be manipulated.</param>
        /// <param name="getDefaultEntities">The delegate for retrieving the entity/entities from which the default values should be taken.</param>
        /// <exception cref="ArgumentNullException"><paramref name="owner"/> or <paramref name="bindingSource"/> was <see langword="null"/>.</exception>
        public EffectiveMemberControlManipulator(Control owner, BindingSourceProxy bindingSource, Func<TEntity, IEnumerable<IBusinessEntity>>? getDefaultEntities = null)
        {
            if (owner == null) {
                throw new ArgumentNullException(nameof(owner));
            }

            BindingSource = bindingSource ?? throw new ArgumentNullException(nameof(bindingSource));
            // With no delegate, the current entity has no default entities, so nothing is ever
            // subscribed.
            this.getDefaultEntities = getDefaultEntities ?? (_ => Array.Empty<IBusinessEntity>());
            BindingSource.ExtendedCurrentChanged += HandleBindingSourceExtendedCurrentChanged;

            resetValueMenuItem = new DXMenuItem(FormMessages.ResetValue, ResetValueMenuItemClick) { BeginGroup = true };

            // Uses the first field of the owner's type whose type is BarManager; the popup with
            // its reset button is built only when such a field exists.
            if (owner.GetType().GetFieldInfos(typeof(BarManager), false).FirstOrDefault() is { } barManagerField) {
                barManager = (BarManager)barManagerField.GetValue(owner);
                popupMenu = new PopupMenu(barManager);
                resetValueBarButtonItem = new BarButtonItem(barManager, FormMessages.ResetValue);
                resetValueBarButtonItem.ItemClick += ResetValueMenuItemClick;
                popupMenu.LinksPersistInfo.Add(new LinkPersistInfo(resetValueBarButtonItem));
                popupMenu.BeforePopup += PopupMenuBeforePopup;
            }

            // Mappings must be built after the bar-manager fields are set, because CreateMappings
            // calls AttachPopupMenu, which reads barManager and popupMenu.
            mappings = CreateMappings(owner);
            reverseMappings = CreateReverseMappings(mappings);
        }

        IDictionary<IMemberInfo, ControlMapping<TEntity>> CreateMappings(Control owner)
        {
            IQueryHelper helper = QueryHelper.GetHelper(typeof(TEntity));
            var mappings = new Dictionary<IMemberInfo, ControlMapping<TEntity>>(13);

            foreach (Control control in ControlAnalyzer.GetControls(owner, static control => control.DataBindings.Count > 0)) {
                foreach (Binding binding in control.DataBindings.OfType<Binding>()) {
                    // A binding counts only if its source is a BindingSourceProxy with the same
                    // ViewModelBindingSourceName and its member path resolves to an
                    // IEffectiveMemberInfo<TEntity>; all other bindings are ignored.
                    if (binding.DataSource is BindingSourceProxy bindingSource
                    && bindingSource.ViewModelBindingSourceName == BindingSource.ViewModelBindingSourceName
                    && helper.GetMemberInformation(binding.BindingMemberInfo.BindingMember) is IEffectiveMemberInfo<TEntity> effectiveInfo) {

                        AttachPopupMenu(control);

                        if (mappings.TryGetValue(effectiveInfo, out var mapping)) {
                            mapping.AddControl(control, bindingSource);
                            continue;
                        }

                        mapping = new ControlMapping<TEntity>(this, control, effectiveInfo, bindingSource);
                        toDispose.Add(mapping);
                        mappings.Add(effectiveInfo, mapping);
                    }
                }
            }

            foreach (var userControl in ControlAnalyzer.GetControlsOfType<UserControlProxy>(owner)) {
                // Singal creation of control to retrieve once created missing mappings.
                userControl.HandleCreated += UserControlProxyHandleCreated;
            }

            return mappings;
        }

        void UserControlProxyHandleCreated(object sender, EventArgs e)
        {
            if (sender == null) {
                throw new ArgumentNullException(nameof(sender));
            }

            // Scans only the newly created user control; any mappings it creates are added to
            // toDispose by CreateMappings itself.
            var newMappings = CreateMappings((Control)sender);
            if (!newMappings.Any()) {
                return;
            }

            MergeMappings(newMappings);

            // Re-subscribing and then queuing a refresh brings the newly found controls up to date
            // with the current entity and its defaults.
            HandleBindingSourceExtendedCurrentChanged();
            HandleDefaultEntityDataChanged();
        }

        void MergeMappings(IDictionary<IMemberInfo, ControlMapping<TEntity>> newMappings)
        {
            // For a member that is already known, the new controls and their proxies go into the
            // existing mapping; otherwise the whole new mapping is adopted.
            foreach (var newMapping in newMappings) {
                if (mappings.TryGetValue(newMapping.Key, out var mapping)) {
                    foreach (var controlWithProxy in newMapping.Value.ControlsWithProxy) {
                        mapping.AddControl(controlWithProxy.Key, controlWithProxy.Value);
                    }
                } else {
                    mappings.Add(newMapping);
                }
            }

            // Reverse entries come from the new mappings only; a control already present in
            // reverseMappings is updated rather than added again.
            foreach (var reverseMapping in CreateReverseMappings(newMappings)) {
                reverseMappings[reverseMapping.Key] = reverseMapping.Value;
            }
        }

        void HandleBindingSourceExtendedCurrentChanged(object sender, ExtendedCurrentChangedEventArgs e) =>
            HandleBindingSourceExtendedCurrentChanged();

        void HandleBindingSourceExtendedCurrentChanged()
        {
            // Detaching first keeps a default entity from being subscribed twice when the current
            // entity changes repeatedly.
            DetachFromDefaultEntities();

            if (CurrentEntity != null) {
                // Null results are filtered out; for example, if the delegate returns a, null and
                // b, only a and b are subscribed. When there is no current entity, the list stays
                // empty.
                defaultEntities.Add(getDefaultEntities(CurrentEntity).WhereNotNull());
            }

            foreach (var defaultEntity in defaultEntities) {
                defaultEntity.DataChanged += HandleDefaultEntityDataChanged;
            }
        }

        void DetachFromDefaultEntities()
        {
            foreach (var defaultEntity in defaultEntities) {
                defaultEntity.DataChanged -= HandleDefaultEntityDataChanged;
            }
            defaultEntities.Clear();
        }

        void HandleDefaultEntityDataChanged(object sender, EventArgs e) => HandleDefaultEntityDataChanged();

        void HandleDefaultEntityDataChanged()
        {
            // The ??= coalesces refreshes: while a task is pending, further calls return without
            // scheduling another, until the core resets the field.
            handleDefaultEntityDataChangedTask ??= Task.Factory.Run(HandleDefaultEntityDataChangedCore, scheduler);
        }

        void HandleDefaultEntityDataChangedCore()
        {
            // An empty property name raises a change notification for all properties of the
            // current entity at once.
            CurrentEntity?.FirePropertyChanged(string.Empty);

            foreach (var mapping in mappings.Values) {
                mapping.AdjustControls(true);
            }

            // Cleared last so that a DataChanged event raised during the adjustment does not queue
            // a second refresh.
            handleDefaultEntityDataChangedTask = null;
        }

        void AttachPopupMenu(Control control)
        {
            // Plain TextEdits get the reset item through their built-in editor menu; ButtonEdits
            // and other controls use the bar popup, and they get no reset command at all when
            // there is no BarManager.
            if (control is TextEdit textBox && textBox is not ButtonEdit) {
                textBox.Properties.BeforeShowMenu += ControlBeforeShowMenu;
            } else if (barManager != null) {
                barManager.SetPopupContextMenu(control, popupMenu);

                control.MouseEnter += (object sender, EventArgs args) => selectedControl = sender as Control;
                control.MouseLeave += (object sender, EventArgs args) => selectedControl = null;
            }
        }

        static IDictionary<Control, IEffectiveMemberInfo<TEntity>> CreateReverseMappings(IDictionary<IMemberInfo, ControlMapping<TEntity>> mappings)
        {
            var reverseMappings = new Dictionary<Control, IEffectiveMemberInfo<TEntity>>(mappings.Count);

            // Flattens every mapping into pairs of control and member; the indexer means a control
            // listed under two members keeps the member seen last.
            foreach (var pair in mappings.Values.SelectMany(mapping => mapping.Controls, (mapping, control) => new KeyValuePair<Control, IEffectiveMemberInfo<TEntity>>(control, mapping.EffectiveInfo))) {
                reverseMappings[pair.Key] = pair.Value;
            }

            return reverseMappings;
        }

        void ControlBeforeShowMenu(object sender, BeforeShowMenuEventArgs e)
        {
            // The menu's Tag marks that the shared reset item was already added, so it is added
            // only once per editor menu.
            if (e.Menu.Tag == null) {
                e.Menu.Items.Add(resetValueMenuItem);
                e.Menu.Tag = resetValueMenuItem;
            }

            BeforeShowMenuCore(sender as Control);
        }

        void PopupMenuBeforePopup(object sender, System.ComponentModel.CancelEventArgs e) => BeforeShowMenuCore(selectedControl);

        void BeforeShowMenuCore(Control? sender)
        {
            // Cleared first so that a control without a mapping leaves the reset command disabled.
            selectedMember = null;

            if (sender != null) {
                reverseMappings.TryGetValue(sender, out selectedMember);
            }

            // Reset is offered only if the control maps to a member, a current entity exists, and
            // that entity's value for the member is not its default.
            var enabled = selectedMember != null && CurrentEntity != null && !selectedMember.HasDefaultValue(CurrentEntity);
            resetValueMenuItem.Enabled = enabled;
            if (resetValueBarButtonItem != null) {
                resetValueBarButtonItem.Enabled = enabled;
            }
        }

        void ResetValueMenuItemClick(object sender, EventArgs e)
        {
            // Safe to dereference only because the menu item is disabled unless both values were
            // non-null when the menu was shown.
            selectedMember!.Clear(CurrentEntity!);
        }

        public void Dispose()
        {
            // Unsubscribes from the default entities first so that no refresh is queued while the
            // mappings are being disposed.
            DetachFromDefaultEntities();
            foreach (var disposable in toDispose) {
                disposable.Dispose();
            }

            mappings.Clear();
            reverseMappings.Clear();
            popupMenu?.Dispose();
            resetValueMenuItem?.Dispose();
        }
    }
}
