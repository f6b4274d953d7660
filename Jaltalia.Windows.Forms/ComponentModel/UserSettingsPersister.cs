using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Jaltalia.ComponentModel.Internal;
using Jaltalia.Diagnostics;
using Jaltalia.Serialization;
using Jaltalia.Windows.Forms;
using Jaltalia.Windows.Forms.Diagnostics;

namespace Jaltalia.ComponentModel
{
    /// <summary>
    /// Persistet Benutzereingenschaften, wie z.B. Fenstereigenschaften.
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    ///   <item>Um Einstellungen zu Speichern/Laden, muss die statische Methode <see cref="Initialize"/> aufgerufen werden. Dies geschieht <b>einmalig</b> nach dem Programmstart.</item>
    ///   <item><see cref="Loading"/> und <see cref="Saving"/> sind e.g. dazu gedacht, um zusätzliche Eigenschaften anzubinden.</item>
    /// </list>
    /// </remarks>
    [ToolboxItem(true)]
    [ToolboxBitmapAttribute(typeof(FormMessages), "Design.UserSettingsPersister.bmp")]
    public sealed class UserSettingsPersister : Component
    {
        /// <summary>
        /// Shared by every instance; set once by Initialize and replaced by a no-op provider on
        /// first use if Initialize was never called.
        /// </summary>
        private static IUserSettingsPersistenceProvider persistenceProvider;
        private static readonly JaltaliaLog staticLogger = new JaltaliaLog(typeof(UserSettingsPersister));
        private ContainerControl containerControl;
        private string baseKey;
        private JaltaliaLog logger;
        private bool wasAutoLoaded;
        private bool isDisposed;

        /// <summary>
        /// Ruft eine neue Instanz vom Typ <see cref="UserSettingsPersister"/> auf.
        /// </summary>
        /// <remarks>
        /// Um Einstellungen zu Speichern/Laden, muss die statische Methode <see cref="Initialize"/> aufgerufen werden. Dies geschieht <b>einmalig</b> nach dem Programmstart.
        /// </remarks>
        public UserSettingsPersister()
            : this(null)
        {
        }

        /// <summary>
        /// gibt an, ob die Einstellungen automatisch geladen werden (andernfalls muss explizit <see cref="Load"/> aufgerufen werden)
        /// </summary>
        [DefaultValue(true)]
        [Description("gibt an, ob die Einstellungen automatisch geladen werden (andernfalls muss explizit Load() aufgerufen werden)")]
        public bool AutoLoadSettings { get; set; } = true;

        /// <summary>
        /// gibt an, ob die Position des Formulars automatisch gespeichert wird
        /// </summary>
        [DefaultValue(true)]
        [Description("gibt an, ob die Position des Formulars automatisch gespeichert wird")]
        public bool AutoSavePosition { get; set; } = true;

        /// <summary>
        /// Ruft eine neue Instanz vom Typ <see cref="UserSettingsPersister"/> auf.
        /// </summary>
        /// <param name="container">Container, den die Komponente automatisch erzeugen soll</param>
        /// <remarks>
        /// Um Einstellungen zu Speichern/Laden, muss die statische Methode <see cref="Initialize"/> aufgerufen werden. Dies geschieht <b>einmalig</b> nach dem Programmstart.
        /// </remarks>
        public UserSettingsPersister(IContainer container)
        {
            if (container != null)
                container.Add(this);
        }

        /// <summary>
        /// Initialisiert <see cref="UserSettingsPersister"/>.
        /// </summary>
        /// <param name="provider">Loader, der sich um das Laden/Speichern der Dateien kümmert</param>
        public static void Initialize(IUserSettingsPersistenceProvider provider)
        {
            persistenceProvider = provider ?? throw new ArgumentNullException(nameof(provider));

            // The handler is added on every call, so calling Initialize more than once makes each
            // display change run MoveFormsToVisibleRange several times.
            SystemEvents.DisplaySettingsChanged += (_, __) => MoveFormsToVisibleRange();
        }

        /// <summary>
        /// Verschiebt alle (nicht versteckten) Formulare, die außerhalb des sichtbaren Bereichs sind, wieder in den sichtbaren Bereich.
        /// </summary>
        /// <remarks>
        /// Stellt sicher, dass Benutzer auch nach Änderung der Anzeigeauflösung weiterarbeiten können.
        /// </remarks>
        public static void MoveFormsToVisibleRange()
        {
			// Pseudo forms such as popups and menus are skipped so only real windows get moved.
			var openForms = System.Windows.Forms.Application.OpenForms.OfType<Form>().Where(form => !FormsEnvironmentHelper.IsPseudoForm(form)).ToList();
            int positionMove = 0;
            foreach (var form in openForms)
            {
                // Each off-screen form is stacked 20 pixels further down and right than the
                // previous one, e.g. the third lands at (40, 40), so they don't cover each other;
                // size is kept.
                if (!FormsEnvironmentHelper.IsInVisibleRange(new Rectangle(form.Location, form.Size)))
                {
                    form.SetBounds(positionMove, positionMove, form.Width, form.Height);
                    positionMove += 20;
                }
            }
        }

        /// <summary>
        /// Löscht alle Benutzer-Einstellungen.
        /// </summary>
        /// <param name="disablePersistenceUntilRestart">gibt an, ob das persistieren von Einstellungen bis zum erneuten Start deaktiviert werden soll</param>
        public static void ClearAllSettings(bool disablePersistenceUntilRestart = false)
        {
            PersistenceProvider.ClearAllSettings(disablePersistenceUntilRestart);
        }

        /// <summary>
        /// Löscht alle Benutzer-Einstellungen für ein Formular.
        /// </summary>
        /// <remarks>
        /// Wird vor allem verwendet, wenn ein Benutzer zurückgesetzt werden soll.
        /// Die Einstellungen werden erst dann gelöscht, wenn die Methode <see cref="Load"/> ausgelöst wird.
        /// </remarks>
        /// <param name="form">Form, dessen Einstellungen gelöscht werden sollen</param>
        public static void Clear(Form form)
        {
            if (form == null)
                throw new ArgumentNullException(nameof(form));

			// The form is passed as both arguments, so the key is the form's full type name, and
			// the provider deletes every value whose name starts with it, including subkeyed and
			// user control entries.
			PersistenceProvider.ClearValue(GetBaseKey(form, form));
        }

        private static IUserSettingsPersistenceProvider PersistenceProvider
        {
            get
            {
                // Falling back to a provider that stores nothing lets components work without
                // Initialize: loads find nothing and saves are dropped, with one warning logged.
                if (persistenceProvider == null)
                {
                    staticLogger.Warn(FormErrors.UserSettingsPersisterNotInitialized);
                    persistenceProvider = new DummyPersistenceProvider();
                }
                return persistenceProvider;
            }
        }

        private JaltaliaLog Logger
        {
            // The logger is created on first use so it can be named after the container's type; if
            // no container is set yet, the persister's own type is used, and that name then
            // sticks.
            get { return LazyInitializer.EnsureInitialized(ref logger, () => new JaltaliaLog(ContainerControl?.GetType() ?? GetType())); }
        }

        /// <summary>
        /// Ruft das <see cref="ContainerControl"/> ab, dessen Eigenschaften persistiert werden sollen oder legt diese Eigenschaft fest.
        /// </summary>
        [Browsable(false)]
        public ContainerControl ContainerControl
        {
            get { return containerControl; }
            set
            {
                containerControl = value;

                // Setting the container again adds the handler again without removing it from the
                // old container; Load runs at most once anyway because of wasAutoLoaded.
                AttachContainerControlLoadEvent(attach: true); //OnContainerControlLoad auch aufrufen, wenn durch Designer gesetzt
            }
        }

        private void AttachContainerControlLoadEvent(bool attach)
        {
            if (containerControl is Form form)
            {
                if (attach)
                    form.Load += OnContainerControlLoad;
                else
                    form.Load -= OnContainerControlLoad;

                return;
            }

            if (containerControl is UserControl userForm)
            {
                if (attach)
                    userForm.Load += OnContainerControlLoad;
                else
                    userForm.Load -= OnContainerControlLoad;
            }
        }

        /// <summary>
        /// Ruft <see cref="Form"/> ab, das von <see cref="ContainerControl"/> enthalten wird oder legt dieses fest.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Form Form
        {
            get
            {
                if (containerControl == null)
                    return null;

                return containerControl as Form ?? containerControl.ParentForm;
            }
            set
            {
                ContainerControl = value;
            }
        }

        /// <summary>
        /// Ruft <see cref="ISite"/> ab, das für die Komponente verwendet wird bzw. legt dieses fest.
        /// </summary>
        public override ISite Site
        {
            get { return base.Site; }
            set
            {
                base.Site = value;

                //Von Komponenten auf dem Formular bekommen wir keine Referenz auf die Form; hier aktiv eine holen
                var service = value?.GetService(typeof(IDesignerHost)) as IDesignerHost;
                if (service != null)
                {
                    // In the designer the root component is the form or user control being edited,
                    // so the container is taken from there; anything else is rejected.
                    containerControl = service.RootComponent as ContainerControl;
                    if (containerControl == null)
                        throw new NotSupportedException(FormErrors.UserSettingsPersisterOnlySupportsFormsOrUserControls);
                }
            }
        }

        /// <summary>
        /// gibt an, unter welchem Unterschlüssel die Eigenschaften persistiert werden (kann auch leer sein)
        /// </summary>
        [DefaultValue(null)]
        [Description("gibt an, unter welchem Unterschlüssel die Eigenschaften persistiert werden (kann auch leer sein)")]
        public string Subkey { get; set; }

        /// <summary>
        /// wird ausgelöst, wenn die Einstellungen geladen werden
        /// </summary>
        [Description("wird ausgelöst, wenn die Einstellungen geladen werden")]
        public event EventHandler<PersistUserSettingsEventArgs> Loading;

        /// <summary>
        /// wird ausgelöst, wenn die Einstellungen gespeichert werden
        /// </summary>
        [Description("wird ausgelöst, wenn die Einstellungen gespeichert werden")]
        public event EventHandler<PersistUserSettingsEventArgs> Saving;

        private void OnContainerControlLoad(object sender, EventArgs e)
        {
            // The key is computed again when the container loads, because a user control's
            // ParentForm is only known once it sits on its form.
            baseKey = GetBaseKey(Form, containerControl); //Wert von ContainerControl holen, wenn Komponente im Designer instanziiert wird

            // Auto-load happens only on the first Load event, so showing a container again does
            // not overwrite changes made since.
            if (AutoLoadSettings && !wasAutoLoaded)
            {
                Load();
                wasAutoLoaded = true;
            }
        }

        /// <summary>
        /// Lädt die Einstellungen
        /// </summary>
        public void Load()
        {
			if (TryGetUserSettings(out UserSettings settings))
                LoadSettings(settings);
        }

        /// <summary>
        /// A missing or empty stored value counts as no settings, and Load then leaves the
        /// container unchanged.
        /// </summary>
        private bool TryGetUserSettings([MaybeNullWhen(false)] [NotNullWhen(true)] out UserSettings settings)
        {
            settings = null;

            var userSettingsAsBinary = PersistenceProvider.GetValue(Key);
            if (userSettingsAsBinary.IsNullOrEmpty())
                return false;

            settings = userSettingsAsBinary.ToObject<UserSettings>();
            return true;
        }

        private void LoadSettings(UserSettings settings)
        {
            if (ContainerControl is Form form)
            {
                // Maximized windows are restored even when their normal bounds are off-screen or
                // too small; otherwise bounds are applied only when they pass IsValid.
                if (settings.WindowsState == FormWindowState.Maximized || settings.IsValid)
                    form.SetBounds(AutoSavePosition ? settings.Left : form.Left, AutoSavePosition ? settings.Top : form.Top, settings.Width, settings.Height);

                // A stored Minimized state is never restored, so the window does not reopen
                // minimized.
                if (settings.WindowsState != FormWindowState.Minimized)
                    form.WindowState = settings.WindowsState;
            }

            // Loading is not raised when no custom properties were stored, so handlers only run
            // when there is something to read.
            if (settings.UserDefinedProperties.IsEmpty) //keine weitere Arbeit nötig
                return;

			// A handler that asks for a property missing from older stored settings throws
			// KeyNotFoundException; it is logged and loading goes on.
			try
			{
				Loading?.Invoke(this, new PersistUserSettingsEventArgs(settings.UserDefinedProperties));
			}
			catch (KeyNotFoundException ex)
			{
				Logger.Info("Fehler bei LoadSettings", ex);
			}
		}

        /// <summary>
        /// Speichert die Einstellungen
        /// </summary>
        public void Save()
        {
            var settings = CreateUserSettings();

            PersistenceProvider.SetValue(Key, settings.ToBinaryXml());
        }

        private UserSettings CreateUserSettings()
        {
            UserSettings settings;

            if (ContainerControl is Form form)
            {
                var bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
                settings = new UserSettings
                {
                    Left = AutoSavePosition ? bounds.Left : 0,
                    Top = AutoSavePosition ? bounds.Top : 0,
                    Width = bounds.Width,
                    Height = bounds.Height,
                    WindowsState = form.WindowState
                };
            }

            else
            {
                // For a user control only the custom properties raised through Saving are stored.
                settings = new UserSettings();
            }

            Saving?.Invoke(this, new PersistUserSettingsEventArgs(settings.UserDefinedProperties));

            return settings;
        }

        internal string Key
        {
            get
            {
                // Example: form "A.MainForm", user control "Grid", Subkey "Left" gives
                // "A.MainForm.Grid.Left".
                return AppendSubkey(BaseKey, Subkey);
            }
        }

        internal string BaseKey
        {
            get
            {
                return baseKey ?? (baseKey = GetBaseKey(Form, containerControl));
            }
        }

        private static string GetBaseKey(Form form, ContainerControl containerControl)
        {
            if (containerControl == null)
                return null;

            // For a form, the form's full type name is the key.
            if (containerControl is Form)
                return form.GetType().FullName;

            if (form == null)
                return containerControl.GetType().FullName;

            // A user control uses only its short type name after the form's full name, so two
            // controls with the same short name on one form share a key unless Subkey differs.
            return AppendSubkey(form.GetType().FullName, containerControl.GetType().Name);
        }

        private static string AppendSubkey(string value, string subkey)
        {
            // A whitespace-only part is dropped with no dot; if both are empty the result is an
            // empty string.
            if (subkey.IsNullOrWhiteSpace())
                return value ?? string.Empty;

            if (value.IsNullOrWhiteSpace())
                return subkey ?? string.Empty;

            return value + "." + subkey;
        }

        /// <summary>
        /// Gibt nicht verwaltete Ressourcen frei und löst den <see cref="UserSettingsPersister">UserSettingsPersister</see> auf. Optional können Ressourcen bei <paramref name="disposing"/> auch in verwalteten Objekten freigegeben werden.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> bewirkt bei der Auflösung, dass sowohl von verwalteten als auch nicht verwalteten Ressourcen des aufgerufenen Objekts bereinigt wird und ein expliziter Aufruf des <see cref="Dispose()"/> Destruktors von einem alle verweisenden Objekt aus, z.B. der von Finalise ausgeht, sichergestellt wird.
        /// <c>true</c> ist der einzige akzeptable Wert des Parameters bei Aufruf durch den Anwender.
        /// <para>
        /// <c>false</c> bewirkt bei der Auflösung, dass nur nicht verwaltete Ressourcen des aufgerufenen Objekts bereinigt werden. Optional können bei Verweis auch verwaltete Ressourcen im aufrufenden Objekt bereinigt werden. Verweise von einem wiederum auf das aufgerufene Objekt selbst werden bei der Auflösung in keinem Fall beachtet.
        /// <c>false</c> ist kein akzeptabler Wert des Parameters bei Aufruf durch den Anwender.
        /// </para></param>
        protected override void Dispose(bool disposing)
        {
            // Settings are saved once, when disposed explicitly, after detaching from Load so no
            // load can follow the save.
            if (disposing && !isDisposed)
            {
                isDisposed = true;
                AttachContainerControlLoadEvent(attach: false);
                Save();
            }

            base.Dispose(disposing);
        }
    }
}
