using DevExpress.XtraEditors;
using Jaltalia.Diagnostics;
using Jaltalia.Reflection;
using Jaltalia.Windows.Forms.Commands;
using Jaltalia.Windows.Forms.EntitySupport.Internal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    /// <summary>
    /// Stellt ein Windows-Form zur Durchführung von Suchen bereit, das konfiguriert, mit der Suche beauftragt und
    /// abgerufen werden kann. Das Form kann als eigenständige, selbst zu verwaltende Komponente oder verwaltet von einem
    /// JaltaliaSearchFormHandler zum Einsatz kommen.
    /// </summary>
    public class JaltaliaSearchForm : DevExpress.XtraEditors.XtraForm, IJaltaliaSearchFormInternal
    {

        /// <summary>
        /// Returns the dialog on top of this thread's stack, or null when the thread has never
        /// pushed one or the stack is empty. Checking IsValueCreated first avoids creating an empty
        /// stack just to read it.
        /// </summary>
        internal static Form ShowingInstance
        {
            get
            {
                if (!dialogs.IsValueCreated || dialogs.Value.Count <= 0) return null;
                return dialogs.Value.Peek();
            }
        }

        /// <summary>
        /// One stack per UI thread, so dialogs opened on different threads never see each other's
        /// entries.
        /// </summary>
        private static readonly ThreadLocal<Stack<JaltaliaSearchForm>> dialogs =
            new ThreadLocal<Stack<JaltaliaSearchForm>>(() => new Stack<JaltaliaSearchForm>());

        public JaltaliaSearchForm()
        {
            EditFormHelper.RegisterCustomEditsInDesignMode();
        }
        protected Type EntityType { get; private set; }

        /// <summary>
        /// Gibt den Namen des Layouts an. Leerstring ist kein Name, es wird das unbenannte verwendet.
        /// </summary>
        [Category("Layout"), Description("gibt das Layout des Formulars an")]
        public string FormLayout { get; set; }

        /// <summary>
        /// The entity type is stored before the call, so the Search method reached through Invoke
        /// can read EntityType while it runs.
        /// </summary>
        object IJaltaliaSearchFormInternal.ExecuteSearch(Type entityType, IDictionary<string, object> parameters)
        {
            EntityType = entityType;
            return this.Invoke<object>("Search", parameters);
        }

        /// <summary>
        /// Stellt das Suchform modal dar und gibt das dabei ermittelte DialogResult zurück.
        /// Übernimmt für die Dialogstackverwaltung jetzt auch Aufgaben von IJaltaliaSearchFormHandler.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            // Pushed before base.ShowDialog, so ShowingInstance already returns this form while
            // the modal loop starts and OnShown runs.
            dialogs.Value.Push(this);
            try
            {
                return base.ShowDialog();
            }
            finally
            {
                // Popped only if this form is still on top. OnShown normally pops it first, so
                // this guard stops a second pop from removing another dialog's entry.
                if (ShowingInstance == this) dialogs.Value.Pop();
            }
        }

        [Browsable(false)]
        public bool IsModal { get; private set; }

        /// <summary>
        /// Sorgt für die Aktivierung des Forms und Darstllung im Vordergrund.
        /// Beendet aber auch den Lebenszylkus modaler Instanzen im Dialog-Stack
        /// Diese Instanzen sind nur bis zum Anzeigen dort.
        /// Wie auch EditForm unterstützt das Form sensitiv die nicht-UI-Threading SyncInvokerCommand
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Activation and bringing to front happen only while a SyncInvokerCommand is active.
            if (SyncInvokerCommand.IsActive)
            {
                JaltaliaApplicationContext.ActivateForm(this);
                BringToFront();
            }

            // Modal is read here because it is already set once the form is shown.
            IsModal = Modal;

            // A modal instance stays on the stack only until it is shown. After that,
            // ShowingInstance no longer returns it.
            if (ShowingInstance == this) dialogs.Value.Pop();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Once the form has been hidden at runtime, later showings keep the last position
            // instead of the StartPosition set at design time.
            if (!Visible && EnvironmentHelper.IsRuntimeMode)
            {
                StartPosition = FormStartPosition.Manual;
            }
        }

        bool IJaltaliaSearchFormInternal.IsCached { get; set; }

        bool IJaltaliaSearchFormInternal.Visible { get { return Visible; } }
        event EventHandler IJaltaliaSearchFormInternal.VisibleChanged { add { VisibleChanged += value; } remove { VisibleChanged -= value; } }
    }
}
