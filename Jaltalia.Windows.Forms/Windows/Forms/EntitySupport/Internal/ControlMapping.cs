/*
 * Marks the edit controls bound to one entity member in bold when the current entity's member does
 * not hold its default value, and shows that default in a tooltip. The constructor subscribes to
 * the binding source's current-entity and member-change events. Each event leads through
 * DetermineCurrentEntity or AdjustControls to AdjustControl for every mapped control. Lookup
 * editors also feed their list adapter's events into a forced adjustment, since the default's
 * display text depends on the list contents. Dispose detaches all these handlers and clears the
 * control and adapter maps.
 */
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.ListControls;
using DevExpress.XtraEditors.Repository;
using Jaltalia.ComponentModel;
using Jaltalia.PersistenceFramework;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.Reflection;
using Jaltalia.Windows.Forms.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.EntitySupport.Internal
{
    internal sealed class ControlMapping<TEntity> : IDisposable where TEntity : class, IBusinessEntity
    {
        #region member fields
        private readonly EffectiveMemberControlManipulator<TEntity> manipulator;

        /// <summary>
        /// Each mapped control with the proxy it was added through; its keys are the controls
        /// AdjustControls walks.
        /// </summary>
        private readonly IDictionary<Control, BindingSourceProxy> controls = new Dictionary<Control, BindingSourceProxy>();
        /// <summary>
        /// Adapters of lookup editors, kept so Dispose can unsubscribe from exactly those it
        /// subscribed to.
        /// </summary>
        private readonly List<ListDataAdapter> listAdapters = new List<ListDataAdapter>();
        /// <summary>
        /// Extenders are looked up by control and run after each tooltip change.
        /// </summary>
        private readonly IDictionary<Control, ITooltipExtender> tooltipExtenders = new Dictionary<Control, ITooltipExtender>();

        /// <summary>
        /// The last entity seen, compared by reference to skip redundant adjustments.
        /// </summary>
        private TEntity currentEntity;
        #endregion

        #region construction and disposure
        internal ControlMapping(EffectiveMemberControlManipulator<TEntity> manipulator, Control control, IEffectiveMemberInfo<TEntity> effectiveInfo, BindingSourceProxy proxy)
        {
            this.manipulator = manipulator;
            EffectiveInfo = effectiveInfo;

            manipulator.BindingSource.ExtendedCurrentChanged += HandleBindingSourceExtendedCurrentChanged;
            manipulator.BindingSource.CurrentEntityMemberChanged += HandleBindingSourceCurrentEntityMemberChanged;
            // At this point no control is mapped yet, so only currentEntity is set; AddControl
            // then adjusts the first control.
            DetermineCurrentEntity();

            AddControl(control, proxy);
        }

        internal void AddControl(Control control, BindingSourceProxy proxy)
        {
            // A control found again, as on a rescan, is already mapped.
            if (controls.ContainsKey(control)) return;
            controls.Add(control, proxy);

            var adapter = TryGetListAdapter(control);
            if (adapter != null)
            {
                listAdapters.Add(adapter);
                adapter.DataSourceChanged += HandleListSourceChanged;
#pragma warning disable 0618
                adapter.ListChanged += HandleListSourceChanged;
#pragma warning restore 0618
            }

            ITooltipExtender tooltipExtender = proxy.TryGetTooltipExtender(control, EffectiveInfo);
            if(tooltipExtender != null) tooltipExtenders.Add(control, tooltipExtender);
            // A control added while an entity is current shows its state at once.
            if (currentEntity != null) AdjustControl(control, EffectiveInfo.HasDefaultValue(currentEntity), false);
        }

        /// <summary>
        /// List contents changed: the default's display text may differ even though the bold state
        /// has not, so the update is forced.
        /// </summary>
        private void HandleListSourceChanged(object sender, EventArgs e)
        {
            AdjustControls(true);
        }

        public void Dispose()
        {
            manipulator.BindingSource.ExtendedCurrentChanged -= HandleBindingSourceExtendedCurrentChanged;
            manipulator.BindingSource.CurrentEntityMemberChanged -= HandleBindingSourceCurrentEntityMemberChanged;
            foreach (var adapter in listAdapters)
            {
                adapter.DataSourceChanged -= HandleListSourceChanged;
#pragma warning disable 0618
                adapter.ListChanged -= HandleListSourceChanged;
#pragma warning restore 0618
            }
            controls.Clear();
            listAdapters.Clear();
        }
        #endregion

        internal IEnumerable<Control> Controls => controls.Keys;
        internal IEnumerable<KeyValuePair<Control, BindingSourceProxy>> ControlsWithProxy => controls;
        internal IEffectiveMemberInfo<TEntity> EffectiveInfo { get; }

        /// <summary>
        /// Only DevExpress BaseControl instances get a tooltip; other controls are silently left as
        /// they are.
        /// </summary>
        private void SetToolTip(Control control, string value)
        {
            var editControl = control as BaseControl;
            if (editControl != null)
            {
                editControl.ToolTip = value;
                // by an inoperative ToolTipExtend mechanics we need to do this on our own. 
                if (tooltipExtenders.TryGetValue(control, out var tooltipExtender))
                {
                    tooltipExtender.ExtendTooltip();
                }
            }
        }

        private void HandleBindingSourceCurrentEntityMemberChanged(object sender, MemberChangedEventArgs e)
        {
            // A null MemberInformation is treated as a change to any member, including this one.
            if (e.MemberInformation == null || e.MemberInformation == EffectiveInfo) AdjustControls(false);
        }

        private void HandleBindingSourceExtendedCurrentChanged(object sender, ExtendedCurrentChangedEventArgs e)
        {
            DetermineCurrentEntity();
        }

        private void DetermineCurrentEntity()
        {
            TEntity current = manipulator.BindingSource.Current as TEntity;
            // Example: the binding source reports a new current position that still holds the same
            // entity object; nothing is adjusted.
            if (current == currentEntity) return;
            currentEntity = current;
            AdjustControls(false);
        }

        internal void AdjustControls(bool forceUpdate)
        {
            // Without a current entity, tooltips are cleared, but fonts keep their last state.
            if (currentEntity == null)
            {
                foreach (var editControl in Controls) SetToolTip(editControl, string.Empty);
                return;
            }
            foreach (var editControl in Controls) AdjustControl(editControl, EffectiveInfo.HasDefaultValue(currentEntity), forceUpdate);
        }

#pragma warning disable CA1502 // Avoid excessive complexity
        private void AdjustControl(Control control, bool hasDefaultValue, bool forceUpdate)
        {
            /*
             * Bei Font Color Veränderungen gibt es unschöne Effekte:
             * manche Editoren visualisieren /auch/ noch im deaktivierten Zustand anders,
             * bei manchen Editoren klappt die Eventbehandlung auf Setzen der Eigenschaft
             * der HasDefaultValue nicht, die Daten werden gar nicht gebunden.
             */
            // Font -> darstellung für lookups etc.
            Font originalFont = control.Font;
            // Bold marks "not at default", so a match needs no work: for example, hasDefaultValue
            // true with a regular font gives true != false and returns. Only forceUpdate bypasses
            // this, so that the tooltip is rebuilt.
            if (!forceUpdate && hasDefaultValue != originalFont.Bold) return;

            if (hasDefaultValue)
            {
                SetToolTip(control, string.Empty);
                // Only the Bold bit is removed: a Bold|Italic font becomes Italic.
                control.Font = manipulator.FontCache.GetFont(originalFont, null, originalFont.Style & ~FontStyle.Bold);
                return;
            }

            var value = EffectiveInfo.GetDefaultValue(currentEntity);
            // A member without a default value still goes bold, with the empty-default tooltip.
            if (value == null)
            {
                SetToolTip(control, FormMessages.EmptyDefaultValueToolTip);
            }
            else
            {
                if (value is Enum)
                {
                    // Enum defaults are shown as the localized text from the cached converter for
                    // that enum type.
                    value = EnumConverterCache.Get(value.GetType()).ConvertToString(value);
                }
                else
                {
                    value = ControlMapping<TEntity>.ReviseDefaultValueForLookupEdit(control, value);
                }
                SetToolTip(control, FormMessages.DefaultValueToolTip.FormatWith(value));
            }
            control.Font = manipulator.FontCache.GetFont(originalFont, null, originalFont.Style | FontStyle.Bold);
        }
#pragma warning restore CA1502 // Avoid excessive complexity

        private static object ReviseDefaultValueForLookupEdit(Control control, object defaultValue)
        {
            ListDataAdapter adapter = ControlMapping<TEntity>.TryGetListAdapter(control);
            if (adapter == null) return defaultValue;
            // The cast holds because TryGetListAdapter returns non-null only for LookUpEditBase
            // controls.
            var lookupEdit = (LookUpEditBase)control;
            int index = adapter.FindValueIndex(lookupEdit.Properties.ValueMember, defaultValue);
            // Example: default 3, ValueMember Id, DisplayMember Name; the row with Id 3 at index 2
            // yields that row's Name. If no row matches, the raw value is shown.
            return (index < 0) ? defaultValue : adapter.GetValueAtIndex(lookupEdit.Properties.DisplayMember, index);
        }

        #region Helper Metoden
        private static ListDataAdapter TryGetListAdapter(Control control)
        {
            var editControl = control as LookUpEditBase;
            if (!(control is LookUpEditBase)) return null;
            RepositoryItemLookUpEditBase repository = editControl.Properties;
            // The adapter is read from the repository item's property named DataAdapter; null if
            // the item or the value is missing.
            return (repository == null) ? null : repository.GetPropertyValueOrDefault<ListDataAdapter>("DataAdapter");
        }
        #endregion
    }
}
