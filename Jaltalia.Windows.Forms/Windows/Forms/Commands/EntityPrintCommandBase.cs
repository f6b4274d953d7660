using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraReports.Parameters;
using Jaltalia.Printing;
using Jaltalia.Security;

namespace Jaltalia.Windows.Forms.Commands
{
    /// <summary>
    /// <see cref="ICommand"/> zum Erzeugen neuer <see cref="PersistenceFramework.IBusinessEntity"/>s
    /// </summary>
    [ToolboxItem(false)]
    public abstract class EntityPrintCommandBase : EntityCommandBase
    {
        #region Constructors

        /// <summary>
        /// Konstruktor
        /// </summary>
        protected EntityPrintCommandBase()
        {
            Text = CommandResources.EntityPrint;
            Tooltip = CommandResources.EntityPrintTooltip;
            DefaultImage = FormImages.ImagePrinter;
            DefaultLargeImage = FormImages.ImagePrinter32;
            ShortcutKeys = DefaultShortcut;
            SecondaryShortcutKeys = SecondaryDefaultShortcut;
            // Preview is on by default, matching the DefaultValue(true) on ShowPreview.
            ShowPreview = true;
        }

        #endregion

        /// <inheritdoc />
        protected override void InitializeDomainSpecificPropertiesCore()
        {
            base.InitializeDomainSpecificPropertiesCore();

            // The configured shortcuts override the Ctrl+P default.
            ShortcutKeys          = Shortcuts.ShortcutKeysManager.Primary.EntityPrint;
            SecondaryShortcutKeys = Shortcuts.ShortcutKeysManager.Secondary.EntityPrint;
        }

        /// <inheritdoc />
        [Description("Tastenkürzel zum Ausführen des Commands")]
        [DefaultValue(DefaultShortcut)]
        [UpdatableProperty]
        public sealed override Keys ShortcutKeys
        {
            get => base.ShortcutKeys;
            set => base.ShortcutKeys = value;
        }

        /// <inheritdoc />
        [Description("Zusätzliches Tastenkürzel zum Ausführen des Commands")]
        [DefaultValue(SecondaryDefaultShortcut)]
        public sealed override Keys SecondaryShortcutKeys
        {
            get => base.SecondaryShortcutKeys;
            set => base.SecondaryShortcutKeys = value;
        }

        #region Public Properties

        /// <summary>
        /// bestimmt das zu verwendende Layout aus der DLL selbst
        /// falls leer das Standardlayout
        /// </summary>
        [DefaultValue(null)]
        [Description("Layout für den Report")]
        [Localizable(false)]
        public string Layout { get; set; }

        /// <summary>
        /// Gibt die Anzahl zu druckender Exemplare an
        /// </summary>
        [DefaultValue(0)]
        [Description("Anzahl zu druckender Exemplare. 0 verwendet die Standardeinstellung des Reports.")]
        [Localizable(false)]
        public int Copies { get; set; }

        /// <summary>
        /// Gibt den Namen des Druckers an, auf den die Reportausgabe gelenkt werden soll.
        /// Null oder Leerstring verwenden den Standarddrucker des Reports
        /// </summary>
        [DefaultValue(null)]
        [Description("Name des Druckers für die Ausgabe. Null oder Leerstring verwendet den Standarddrucker des Reports")]
        [Localizable(false)]
        public string PrinterName { get; set; }

        /// <summary>
        /// Gibt an, ob der Reportvorschaudialog angezeigt werden soll
        /// </summary>
        [DefaultValue(true)]
        [Description("bestimmt, ob ein Vorschaudialog angezeigt werden soll")]
        [Localizable(false)]
        public bool ShowPreview { get; set; }

        /// <summary>
        /// Gibt die Parameter an, die auf jeden Fall an den Report gegeben werden sollen.
        /// Diese können z.B. in der Berichtsdefinition ausgewertet werden.
        /// </summary>
        [Description("bestimmt die Parameter, die beim Drucken übergeben werden sollen")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Localizable(false)]
        public ParameterCollection Parameters => LazyInitializer.EnsureInitialized(ref parameters);

        #endregion

        #region Internal Fields

        /// <summary>
        /// Ctrl+P; it must match the DefaultValue attribute on ShortcutKeys.
        /// </summary>
        internal const Keys DefaultShortcut = Keys.P | Keys.Control;

        internal const Keys SecondaryDefaultShortcut = Keys.None;

        #endregion

        #region Private Fields

        private ParameterCollection parameters;

        #endregion
    }
}
