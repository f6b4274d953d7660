/*
 * Base edit form, built on a DevExpress XtraForm, that hands the actual editing to EditFormHelper
 * and reports window events to JaltaliaApplicationContext. The constructor records whether a
 * SyncInvokerCommand was active, and OnShown uses that record later. SetVisibleCore runs inside
 * isShowingMonitor, so IsLoadingRootEntity reads true while the form is being shown or hidden.
 * Edit parameters live on the MainViewModel, which a subclass supplies through a field named
 * mainViewModel, and Initialize merges the caller's parameters into them. A modal form disposes
 * itself after closing unless AutoDisposeAfterShowDialog is set to false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Jaltalia.Annotations;
using Jaltalia.Collections.Generic;
using Jaltalia.Diagnostics;
using Jaltalia.Gui;
using Jaltalia.Internal;
using Jaltalia.PersistenceFramework;
using Jaltalia.Reflection;
using Jaltalia.Windows.Forms.Commands;
using Jaltalia.Windows.Forms.Controls;
using Jaltalia.Windows.Forms.EntitySupport.Internal;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    /// <summary>
    /// Das Basiseditformular.
    /// </summary>
    public class JaltaliaEditForm : DevExpress.XtraEditors.XtraForm, IJaltaliaEditFormInternal
    {
        /// <summary>
        /// Captured once in the constructor, because OnShown runs later and only then asks the
        /// application context to activate a form created under SyncInvokerCommand.
        /// </summary>
        private readonly bool isCreatedBySyncInvoker;

        /// <summary>
        /// Busy only for the duration of SetVisibleCore, so making the form visible or invisible
        /// counts as loading the root entity.
        /// </summary>
        private readonly ReentrancyMonitor isShowingMonitor = new ReentrancyMonitor();

        /// <summary>
        /// True while visibility is changing or while the view model loads its root entity.
        /// MainViewModel is only read when the monitor is idle, and at runtime that read throws if
        /// the mainViewModel field cannot be found.
        /// </summary>
        bool IJaltaliaEditFormInternal.IsLoadingRootEntity => isShowingMonitor.IsBusy || MainViewModel.IsLoadingRootEntity;

        /// <summary>
        /// Gibt an, ob das Formular nach dem Aufruf von <see cref="IJaltaliaEditForm.Show()"/> automatisch sein
        /// <see cref="Control.Dispose()"/>-Methode auslöst.
        /// </summary>
        [DefaultValue(true)]
        [Category("Behavior")]
        [Description("gibt an, ob das Formular nach dem Aufruf von ShowDialog automatisch disposed wird")]
        public bool AutoDisposeAfterShowDialog { get; set; }

        /// <summary>
        /// Ruft die übergebenen Bearbeitungsparameters ab, für alle dem Form zugeordneten <see cref="MainViewModel"/>
        /// </summary>
        [Category("Behavior")]
        [Description("Parameter für die Bearbeitung des Objekts (z.B. Filterkriterien)")]
        public ParameterDictionary EditParameters => MainViewModel?.EditParameters ?? new ParameterDictionary();

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="JaltaliaEditForm"/>-Klasse.
        /// </summary>
        public JaltaliaEditForm()
        {
            isCreatedBySyncInvoker = SyncInvokerCommand.IsActive;
            AutoDisposeAfterShowDialog = true;
            JaltaliaApplicationContext.SetDefaultOwner(this);
            EditFormHelper.RegisterCustomEditsInDesignMode();
        }

        /// <inheritdoc/>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // When the helper reports pending changes, the form is passed to BringToFront so it
            // stays in front while the base closing handlers run; with no pending changes null is
            // passed. The snapshot is disposed as soon as the base call returns.
            using (var formStateSnapshot = FormStateSnapshot.BringToFront(EditFormHelper.HasPendingChanges(this) ? this : null))
            {
                base.OnFormClosing(e);
            }
        }

        /// <inheritdoc/>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // WinForms does not dispose a form shown with ShowDialog when it closes, so modal
            // forms dispose themselves here unless AutoDisposeAfterShowDialog is false.
            if (IsModal && AutoDisposeAfterShowDialog) Dispose();
        }

        /// <inheritdoc/>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // BringToFront runs after the base call, so Shown handlers have already executed when
            // the form is raised.
            if (isCreatedBySyncInvoker) JaltaliaApplicationContext.ActivateForm(this);
            BringToFront();
        }

        /// <inheritdoc/>
        protected override void SetVisibleCore(bool value)
        {
            using (isShowingMonitor.Enter())
            {
                base.SetVisibleCore(value);
            }
        }

        /// <inheritdoc/>
        protected override void WndProc(ref System.Windows.Forms.Message msg)
        {
            // Both flags are read before base.WndProc, which receives the message by ref, and the
            // application context is notified only after the base has processed the message.
            bool wMActivate = msg.Msg == 28;
            bool inactive = wMActivate && msg.WParam != IntPtr.Zero;
            base.WndProc(ref msg);
            if (wMActivate) JaltaliaApplicationContext.ApplicationActivated(inactive, this);
        }

        /// <summary>
        /// Only merges editParameters into the view model's parameter dictionary; mainViewModel is
        /// ignored here and left to overrides. If MainViewModel is null, EditParameters yields a
        /// new empty dictionary each time, so the merged values are not kept.
        /// </summary>
        public virtual void Initialize(ViewModelBase mainViewModel, IDictionary<string, object> editParameters)
        {
            EditParameters.SynchronizeWith(editParameters);
        }

        /// <param name="entityType">
        /// Ist von <paramref name="entity"/> abweichend und insbesondere auch NULL, wenn Such-/Editform-Komposition verwendet wird,
        /// um die Formulare vollständig type-agnostisch zu halten.
        /// </param>
        /// <inheritdoc/>
        [MayOmitBaseMethodCall]
        public virtual void Edit(Type entityType, IGuiEditable entity, bool showModal, bool alwaysReadOnly)
        {
            // entityType is not used here; the helper works from the entity and the form alone.
            EditFormHelper.Edit(this, entity, showModal, alwaysReadOnly);
        }

        /// <inheritdoc/>
        [MayOmitBaseMethodCall, EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void Edit(string entityTypeName, EntityKey entityKey, bool showModal, bool alwaysReadOnly)
        {
            // FormManager calls this overload for type names that Type.GetType cannot resolve, and
            // for types that are not IBusinessEntity, so forms opened that way have to override
            // it.
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        [MayOmitBaseMethodCall]
        public virtual void Edit(IGuiEditable entity, bool showModal, ViewModelBase dataContextMaster, bool takeDataContextOwnership)
        {
            EditFormHelper.Edit(this, entity, showModal, dataContextMaster, takeDataContextOwnership);
        }

        /// <inheritdoc/>
        [MayOmitBaseMethodCall]
        public virtual void Show(bool showModal)
        {
            EditFormHelper.Show(this, showModal);
        }

        /// <inheritdoc/>
        [Description("gibt das Layout des Formulars an")]
        [Category("Layout")]
        public virtual string FormLayout { get; set; }

        /// <inheritdoc/>
        [DefaultValue(false)]
        [Category("Behavior")]
        [Description("gibt an, ob das Formular automatisches Layout-Umschalten verbietet")]
        public virtual bool HasFixedLayout { get; set; }

        /// <inheritdoc/>
        [Browsable(false)]
        public virtual bool IsModal => Modal;

        /// <summary>
        /// Found by reflection through a field named mainViewModel. When that lookup returns null,
        /// it throws NotImplementedException at runtime but returns null outside runtime mode, so
        /// the form can still be opened in the designer.
        /// </summary>
        [Browsable(false)]
        public virtual ViewModelBase MainViewModel => this.GetFieldValueOrDefault<ViewModelBase>("mainViewModel") ??
                                                      (EnvironmentHelper.IsRuntimeMode ? throw new NotImplementedException(FormErrors.ConcreteViewModelMustOverrideMainViewModelProperty) : null);

        /// <summary>
        /// Lets the helper veto the main form's closing; a false result sets Cancel on the passed
        /// args, and with null args the result is only returned.
        /// </summary>
        bool ITopLevelForm.MainFormClosing(FormClosingEventArgs args)
        {
            bool result = EditFormHelper.MainFormClosing(this);
            if (!result && args != null) args.Cancel = true;
            return result;
        }

        DialogResult IJaltaliaEditForm.DialogResult => base.DialogResult;
    }
}
