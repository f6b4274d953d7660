using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList;
using Jaltalia.Annotations;
using Jaltalia.Diagnostics;

namespace Jaltalia.Windows.Forms.Commands;

/// <summary>
/// Basisklasse für alle Commands
/// </summary>
[PropertyTab(typeof(EventsTab), PropertyTabScope.Component), DesignTimeVisible(false), Browsable(false)]
public abstract class CommandBase : Component, IJaltaliaCommand {
	#region Fields
	private CommandProvider commandProvider;
	private DevExpress.Utils.SuperToolTip superTip;
	private PropertyDescriptorCollection updatableCommandProperties;
	private Image image;
	private Image largeImage;
	private Image touchImage;
	private string text;
	private Keys shortcutKeys;
	private Keys secondaryShortcutKeys;
	private CheckState checkState;
	private bool checkOnClick;
	private bool visible;
	private bool enabled;
	private bool useDefaultImage;
	private bool wasPopupClosed;
	private readonly List<Component> targets = new List<Component>();
	private readonly Dictionary<Type, Dictionary<string, PropertyInfo>> propertyInfoCache = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
	#endregion

	#region Constructor
	/// <summary>
	/// Konstruktor
	/// </summary>
	protected CommandBase() {
		// These values match the DefaultValue attributes, so the designer does not serialize them
		// for a fresh command.
		this.text = string.Empty;
		this.shortcutKeys = Keys.None;
		this.secondaryShortcutKeys = Keys.None;
		this.enabled = true;
		this.visible = true;
		this.useDefaultImage = true;
		this.IsPermissionCheckEnabled = true;
	}

	/// <inheritdoc />
	protected override void Dispose(bool disposing) {
		if (disposing) {
			if (this.superTip != null) {
				this.superTip.Dispose(); this.superTip = null;
			}

			// Unhooks every target so controls that outlive the command no longer call into it.
			this.targets.ForEach(this.RemoveEventHandlers);
			this.targets.Clear();
		}
		base.Dispose(disposing);
	}
	#endregion

	#region IJaltaliaCommand Members
	void IJaltaliaCommand.OnUpdate(bool force) {
		this.OnUpdate(force);
	}

	/// <summary>
	/// wird ausgelöst, um das Command zu aktualisieren
	/// </summary>
	/// <param name="force">Gibt an, ob erzwungen werden soll, das geerbte OnUpdate auch auszuführen (unabhängig davon, ob sich die Daten geändert haben könnten oder nicht)</param>
	protected virtual void OnUpdate(bool force) {
		this.RefreshEnabled(force);
	}

	/// <summary>
	/// Pushes Enabled only when the effective value differs from the last pushed one, or when
	/// forced. The first call always pushes, because nothing has been recorded yet.
	/// </summary>
	internal void RefreshEnabled(bool force) {
		var effectiveEnabled = this.IsEffectiveEnabled;
		if (!force && this.lastEffectiveEnabled.HasValue && this.lastEffectiveEnabled == effectiveEnabled) return;

		this.lastEffectiveEnabled = effectiveEnabled;
		this.UpdateAllTargets(UpdatableProperty.Enabled, effectiveEnabled);
	}

	bool IJaltaliaCommand.CanExecute(object parameter) {
		return this.IsEffectiveEnabled;
	}

	/// <inheritdoc />
	public event EventHandler CanExecuteChanged;

	void OnCanExecuteChanged() {
		this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
	}
	#endregion

	#region Events...
	/// <summary>
	/// wird vor dem Ausführen des Commands ausgelöst
	/// </summary>
	[Description("Wird vor dem Ausführen des Commands ausgelöst")]
	public event CancelEventHandler Executing;

	/// <summary>
	/// wird vor dem Ausführen des Commands ausgelöst
	/// </summary>
	protected internal virtual void OnExecuting(CancelEventArgs e) {
		this.Executing?.Invoke(this, e);
	}

	/// <summary>
	/// wird beim Ausführen des Commands ausgelöst
	/// </summary>
	[Description("Wird beim Ausführen des Commands ausgelöst")]
	public event EventHandler<ExecuteEventArgs> Execute;

	/// <summary>
	/// wird beim Ausführen des Commands ausgelöst
	/// </summary>
	protected virtual void OnExecute(ExecuteEventArgs e) {
		this.Execute?.Invoke(this, e);
	}

	/// <summary>
	/// wird nach dem Ausführen des Commands ausgelöst
	/// </summary>
	[Description("Wird nach dem Ausführen des Commands ausgelöst")]
	public event EventHandler<ExecuteEventArgs> Executed;

	/// <summary>
	/// wird nach dem Ausführen des Commands ausgelöst
	/// </summary>
	protected virtual void OnExecuted(ExecuteEventArgs e) {
		this.Executed?.Invoke(this, e);
	}

	/// <summary>
	/// wird ausgelöst, wenn beim Ausführen des Commands eine Exception ausgelöst wird
	/// </summary>
	[Description("Wird ausgelöst wenn beim Ausführen des Commands eine Exception ausgelöst wird")]
	public event EventHandler<ErrorEventArgs> Error;

	/// <summary>
	/// wird ausgelöst, wenn beim Ausführen des Commands eine Exception ausgelöst wird
	/// </summary>
	protected virtual void OnError(ErrorEventArgs e) {
		this.Error?.Invoke(this, e);
	}

	/// <summary>
	/// wird vom Command ausgelöst, bevor eines der Commands ausgeführt wird
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static event CommandEventHandler BeforeCommand;

	/// <summary>
	/// wird vom Command ausgelöst, nachdem eines der Commands ausgeführt wurde
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static event CommandEventHandler AfterCommand;
	#endregion

	#region Public Properties
	/// <summary>
	/// Liefert den Typ des Commands als String
	/// </summary>
	[Description("Typ des Commands"), Browsable(true)]
	public string CommandType => this.GetType().Name;

	/// <summary>
	/// Der von diesem Command verwendete CommandProvider (z.B. eine ViewModel-Instanz)
	/// </summary>
	[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public CommandProvider CommandProvider {
		get { return this.commandProvider; }
		set {
			// Keeps both sides in sync. The command leaves the old provider's list and joins the
			// new one at most once.
			if (this.commandProvider != value) {
				if (this.commandProvider != null)
					this.commandProvider.Commands.Remove(this);
				if (value != null && !value.Commands.Contains(this))
					value.Commands.Add(this);

				this.commandProvider = value;
			}
		}
	}

	protected bool HasViewModel => this.CommandProvider?.ViewModel != null;

	/// <summary>
	/// Throws NoNullAllowedException when either the provider or its view model is missing.
	/// </summary>
	internal ViewModelBase ViewModelChecked =>
		this.CommandProvider?.ViewModel ?? throw new NoNullAllowedException(JaltaliaErrors.EmptyProperty.FormatWith(this.GetType().Name, "CommandProvider.ViewModel"));

	/// <summary>
	/// das Tastenkürzel zum Ausführen des Commands
	/// </summary>
	[Description("Tastenkürzel zum Ausführen des Commands"), DefaultValue(Keys.None), UpdatablePropertyAttribute]
	public virtual Keys ShortcutKeys {
		get { return this.shortcutKeys; }
		set {
			if (this.shortcutKeys != value) {
				this.shortcutKeys = value;
				this.UpdateAllTargets(UpdatableProperty.ShortcutKeys, this.shortcutKeys);
			}
		}
	}

	/// <summary>
	/// das zusätzliche Tastenkürzel zum Ausführen des Commands
	/// </summary>
	[Description("Zusätzliches Tastenkürzel zum Ausführen des Commands"), DefaultValue(Keys.None)]
	public virtual Keys SecondaryShortcutKeys {
		get { return this.secondaryShortcutKeys; }
		set {
			this.secondaryShortcutKeys = value;
		}
	}

	private string ShortcutText { get { return GetShortcutText(this.ShortcutKeys, this.SecondaryShortcutKeys); } }

	/// <summary>
	/// Example with BracketShortcut set and both keys given: "(A, B)", where A and B are the
	/// converter's text for each key. With only the secondary key it becomes "(B)". With no keys at
	/// all it is an empty string, even when brackets are on.
	/// </summary>
	internal static string GetShortcutText(Keys keys, Keys secondaryKeys) {
		if (keys == Keys.None && secondaryKeys == Keys.None) return string.Empty;

		var shortcutToAppend = new StringBuilder();
		if (CommandProvider.SuperToolTipOptions.HasFlag(SuperToolTipOptions.BracketShortcut))
			shortcutToAppend.Append('(');

		if (keys != Keys.None)
			shortcutToAppend.Append(Internal.JaltaliaKeysConverter.ToString(keys));

		if (secondaryKeys != Keys.None) {
			if (keys != Keys.None)
				shortcutToAppend.Append(", ");

			shortcutToAppend.Append(Internal.JaltaliaKeysConverter.ToString(secondaryKeys));
		}

		if (CommandProvider.SuperToolTipOptions.HasFlag(SuperToolTipOptions.BracketShortcut))
			shortcutToAppend.Append(')');

		return shortcutToAppend.ToString();
	}

	/// <summary>
	/// der Text des Commands
	/// </summary>
	[Description("Text für das Command"), Localizable(true), Bindable(true), UpdatablePropertyAttribute(AlternateTargetPropertyNames = "Text;Caption")]
	public string Text {
		get { return this.text; }
		set {
			if (this.text != value) {
				this.text = value;
				this.UpdateAllTargets(UpdatableProperty.Text, this.text);
			}
		}
	}

	/// <summary>
	/// Priority: an explicit Name, then the name of the view model field holding this instance,
	/// then Text, then the type name. The result is stored in Name, so the lookup runs only once.
	/// </summary>
	string IJaltaliaCommand.Name {
		get {
			if (StringExtensions.IsNullOrEmpty(this.Name)) {
				if (this.HasViewModel) {
					var viewModel = this.commandProvider.ViewModel;
					var fieldInfo = ((IViewModel)viewModel).GetFieldInfos(this.GetType()).FirstOrDefault(fi => fi.GetValue(viewModel) == this);
					if (fieldInfo != null)
						this.Name = fieldInfo.Name;
				}
				if (this.Name == null) {
					this.Name = (StringExtensions.IsNullOrEmpty(this.Text) ? null : this.Text) ?? this.GetType().Name;
				}
			}

			return this.Name;
		}
	}
	/// <summary>
	/// der Name des Commands
	/// Priorität: Name, Text, Type
	/// </summary>
	[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public string Name { get; set; }

	/// <summary>
	/// der checked-State des Commands
	/// </summary>
	[Description("Checked für das Command"), UpdatablePropertyAttribute, DefaultValue(false), Bindable(true), RefreshProperties(RefreshProperties.All), Category("Appearance")]
	public bool Checked {
		// Any state other than Unchecked reads as checked, so Indeterminate counts as true.
		get { return this.CheckState != 0; }
		set {
			if (value != this.Checked) {
				// Setting CheckState already pushes CheckState to the targets. Checked is pushed
				// separately for targets that only have a Checked property.
				this.CheckState = value
					? CheckState.Checked
					: CheckState.Unchecked;

				this.UpdateAllTargets(UpdatableProperty.Checked, value);
			}
		}
	}

	/// <summary>
	/// gibt an, soll die Checked-Eigenschaft beim Ausführen des Commands umgestellt werden
	/// </summary>
	[Description("Checked bei Click setzen"), UpdatablePropertyAttribute, DefaultValue(false), Category("Behavior")]
	public bool CheckOnClick {
		get { return this.checkOnClick; }
		set {
			if (this.checkOnClick != value) {
				this.checkOnClick = value;
				this.UpdateAllTargets(UpdatableProperty.CheckOnClick, this.checkOnClick);
			}
		}
	}

	/// <summary>
	/// der CheckState des Commands
	/// </summary>
	[Description("CheckState für das Command"), UpdatablePropertyAttribute, RefreshProperties(RefreshProperties.All), Category("Appearance"), DefaultValue(0), Bindable(true)]
	public CheckState CheckState {
		get { return this.checkState; }
		set {
			if (value != this.checkState) {
				this.checkState = value;
				this.UpdateAllTargets(UpdatableProperty.CheckState, this.checkState);
			}
		}
	}

	/// <summary>
	/// gibt an, ob das Command angezeigt wird oder nicht.
	/// </summary>
	[Description("Sichtbar"), DefaultValue(true), UpdatablePropertyAttribute, Bindable(true)]
	public bool Visible {
		get { return this.visible; }
		set {
			if (this.visible != value) {
				this.visible = value;
				// Bar items use BarItemVisibility instead of a bool, so both forms are pushed on
				// every change.
				this.UpdateAllTargets(UpdatableProperty.Visible, this.visible);
				// neu in Commands setzen, um auf Visibility prüfen zu können
				this.UpdateAllTargets(UpdatableProperty.Visibility, this.Visibility);
			}
		}
	}

	/// <summary>
	/// gibt an, ob das Command angezeigt  wird oder nicht.
	/// </summary>
	[Browsable(false), UpdatablePropertyAttribute, EditorBrowsable(EditorBrowsableState.Never)]
	public DevExpress.XtraBars.BarItemVisibility Visibility {
		get { return this.Visible ? DevExpress.XtraBars.BarItemVisibility.Always : DevExpress.XtraBars.BarItemVisibility.Never; }
	}

	/// <summary>
	/// gibt an, ob das Command die Standard-Images verwenden soll
	/// </summary>
	[Description("Standard-Image verwenden"), DefaultValue(true)]
	public bool UseDefaultImage {
		get { return this.useDefaultImage; }
		set {
			this.useDefaultImage = value;
			if (this.useDefaultImage)
				this.UpdateTargetImages();
		}
	}

	/// <summary>
	/// Liefert das effektiv zu verwendende Image (entweder das eigene oder das Standardimage)
	/// </summary>
	[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
	 UpdatablePropertyAttribute(AlternateTargetPropertyNames = "Image;Glyph;SmallImage")]
	public Image TargetImage => this.GetTargetImage(this.Image, this.DefaultImage);
	/// <summary>
	/// Liefert das effektiv zu verwendende LargeImage (entweder das eigene oder das Standardimage)
	/// </summary>
	[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
	 UpdatablePropertyAttribute(AlternateTargetPropertyNames = "LargeImage;LargeGlyph")]
	public Image TargetLargeImage => this.GetTargetImage(this.LargeImage, this.DefaultLargeImage);

	/// <summary>
	/// Liefert das effektiv zu verwendende TouchImage (entweder das eigene oder das Standardimage)
	/// </summary>
	[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
	 UpdatablePropertyAttribute(AlternateTargetPropertyNames = "TouchImage")]
	public Image TargetTouchImage => this.GetTargetImage(this.TouchImage, this.DefaultTouchImage);

	/// <summary>
	/// gibt das Standard-Image an
	/// </summary>
	[Category("Behavior"), DefaultValue(null)]
	public Image Image {
		get { return this.image; }
		set {
			if (this.image != value) {
				this.image = value;
				this.UpdateTargetImages();
			}
		}
	}
	/// <summary>
	/// gibt das Standard-LargeImage an
	/// </summary>
	[Category("Behavior"), DefaultValue(null)]
	public Image LargeImage {
		get { return this.largeImage; }
		set {
			if (this.largeImage != value) {
				this.largeImage = value;
				this.UpdateTargetImages();
			}
		}
	}
	/// <summary>
	/// gibt das Standard-TouchImage an
	/// </summary>
	[Category("Behavior"), DefaultValue(null)]
	public Image TouchImage {
		get { return this.touchImage; }
		set {
			if (this.touchImage != value) {
				this.touchImage = value;
				this.UpdateTargetImages();
			}
		}
	}

	/// <summary>
	/// liefert das Standard-Image des Commands
	/// </summary>
	protected Image DefaultImage { get; set; }

	Image IJaltaliaCommand.DefaultImage {
		get { return this.DefaultImage; }
	}
	/// <summary>
	/// liefert das Standard-LargeImage des Commands
	/// </summary>
	protected Image DefaultLargeImage { get; set; }
	/// <summary>
	/// liefert das Standard-TouchImage des Commands
	/// </summary>
	protected Image DefaultTouchImage { get; set; }

	private string tooltip;

	/// <summary>
	/// der Tooltip-Text des Commands (wird als Body in den SuperTip übernommen)
	/// </summary>
	[Description("Tooltip-Text für das Command (wird als Body in den SuperTip übernommen)"),
		Localizable(true), UpdatablePropertyAttribute(AlternateTargetPropertyNames = "Tooltip;ToolTip;ToolTipText;Hint")]
	public string Tooltip {
		get { return this.tooltip; }
		set {
			// The SuperTip is rebuilt here only once it has been created. Otherwise it is built
			// later, when UpdateSuperTip runs.
			if (this.tooltip == value) return;

			this.tooltip = value;
			if (this.superTip != null)
				this.UpdateSuperTip();
		}
	}

	private string tooltipTitle;

	/// <summary>
	/// der Titel des SuperTips (wenn nicht gefüllt, wird statt dessen die Eigenschaft 'Text' genutzt)
	/// </summary>
	[Description("Titel des SuperTips (wenn nicht gefüllt, wird statt dessen die Eigenschaft 'Text' genutzt)"), DefaultValue(null), Localizable(true)]
	public string TooltipTitle {
		get { return this.tooltipTitle; }
		set {
			if (this.tooltipTitle == value) return;

			this.tooltipTitle = value;
			if (this.superTip != null)
				this.UpdateSuperTip();
		}
	}

	/// <summary>
	/// gibt den SuperTip des Commands an
	/// </summary>
	[Browsable(false), UpdatablePropertyAttribute]
	public DevExpress.Utils.SuperToolTip SuperTip => LazyInitializer.EnsureInitialized(ref this.superTip);

	/// <summary>
	/// gibt an, ob das Command auch bei Enter in geöffneten Popups ausgeführt werden soll
	/// </summary>
	[Description("Soll das Command auch bei Enter in geöffneten Popups ausgeführt werden?"), DefaultValue(false)]
	public bool ShouldExecuteInOpenPopups { get; set; }

	internal virtual bool MustPostPendingEdits => true;

	#endregion

	#region Protected Members
	/// <summary>
	/// löst das BeforeCommand-Event aus
	/// </summary>
	protected internal object DoBeforeCommand() {
		// The monitor is passed by ref, so a BeforeCommand handler can hand state to the matching
		// AfterCommand call.
		object monitor = null;
		BeforeCommand?.Invoke(this, ref monitor);
		return monitor;
	}

	/// <summary>
	/// löst das AfterCommand-Event aus
	/// </summary>
	protected internal void DoAfterCommand(object monitor) {
		AfterCommand?.Invoke(this, ref monitor);
	}

	void IJaltaliaCommand.AddTarget(Component target) {
		this.AddTarget(target);
	}

	/// <summary>
	/// fügt dem Command ein Ziel für Updates hinzu
	/// </summary>
	protected internal void AddTarget(Component target) {
		this.targets.Add(target);
		this.AddEventHandlers(target);
		this.UpdateAllProperties(target);
	}

	void IJaltaliaCommand.RemoveTarget(Component target) {
		this.RemoveTarget(target);
	}

	/// <summary>
	/// entfernt ein Ziel für Updates
	/// </summary>
	protected internal void RemoveTarget(Component target) {
		this.targets.Remove(target);
		this.RemoveEventHandlers(target);
	}

	private void UpdateAllProperties(Component target) {
		// alle Eigenschaften des Commands holen
		foreach (var propertyDescriptor in this.UpdatableCommandProperties.OfType<PropertyDescriptor>()) {
			this.UpdateProperty(target, propertyDescriptor.Name, propertyDescriptor.GetValue(this));
		}
		this.OnCanExecuteChanged();
	}

	internal void UpdateProperty(Component target, string commandPropertyName, object value) {
		var targetType = target.GetType();
		var targetPropertyInfo = this.GetOrCreatePropertyInfo(targetType, commandPropertyName);
		if (targetPropertyInfo != null) {
			// BeginUpdate and EndUpdate are called only if the target type has them as public
			// instance methods. EndUpdate sits in finally so the target is not left in update mode
			// when the setter throws.
			var beginUpdateMethodInfo = GetOrCreateMethodInfo(targetType, nameof(CallableMethodNames.BeginUpdate));
			beginUpdateMethodInfo?.Invoke(target, Array.Empty<object>());

			try {
				targetPropertyInfo.SetValue(target, value, null);
			}
			finally {
				var endUpdateMethodInfo = GetOrCreateMethodInfo(targetType, nameof(CallableMethodNames.EndUpdate));
				endUpdateMethodInfo?.Invoke(target, Array.Empty<object>());
			}
		}
	}

	private PropertyInfo GetOrCreatePropertyInfo(Type targetType, string commandPropertyName) {
		if (this.propertyInfoCache.TryGetValue(targetType, out var cacheDictionary)) {
			cacheDictionary.TryGetValue(commandPropertyName, out var knownPropertyInfo);
			return knownPropertyInfo;
		}

		var cache = this.CreatePropertyInfoCache(targetType);
		cache.TryGetValue(commandPropertyName, out var propertyInfo);
		return propertyInfo;
	}

	private Dictionary<string, PropertyInfo> CreatePropertyInfoCache(Type targetType) {
		var cache = new Dictionary<string, PropertyInfo>();
		// The cache is registered before it is filled, and a name that finds no target property is
		// simply absent. Later lookups for that type return null without reflecting again.
		this.propertyInfoCache.Add(targetType, cache);

		// Text boxes and grids never receive Enabled, IsEffectiveEnabled, SuperTip, Text or
		// Tooltip. Otherwise the command would overwrite the edited text or disable the whole
		// grid.
		var isSpecialControl = IsSpecialControlType(targetType);
		var specialPropertiesThatMustNotBeAssigned = isSpecialControl ? Enum.GetNames(typeof(SpecialControlsDoNotTouchPropertyNames)) : Array.Empty<string>();

		foreach (var propertyDescriptor in this.UpdatableCommandProperties.OfType<PropertyDescriptor>()) {
			var commandPropertyName = propertyDescriptor.Name;
			if (isSpecialControl && specialPropertiesThatMustNotBeAssigned.Contains(commandPropertyName))
				continue;

			var updatableAttribute = (UpdatablePropertyAttribute)propertyDescriptor.Attributes[typeof(UpdatablePropertyAttribute)];
			if (updatableAttribute != null) {
				// Alternate names are tried in order and the first public instance property found
				// wins. For example, a target with both Image and Glyph receives TargetImage
				// through Image only.
				foreach (var targetPropertyName in updatableAttribute.GetTargetPropertyNames(commandPropertyName)) {
					var knownPropertyInfo = targetType.GetProperty(targetPropertyName, BindingFlags.Instance | BindingFlags.Public);
					if (knownPropertyInfo != null) {
						cache.Add(commandPropertyName, knownPropertyInfo);
						break;
					}
				}
			}
		}

		return cache;
	}

	private static MethodInfo GetOrCreateMethodInfo(Type targetType, string methodName) {
		if (methodInfoCache.TryGetValue(targetType, out var cacheDictionary)) {
			cacheDictionary.TryGetValue(methodName, out var knownMethodInfo);
			return knownMethodInfo;
		}

		var cache = CreateMethodInfoCache(targetType);
		cache.TryGetValue(methodName, out var methodInfo);
		return methodInfo;
	}

	private static Dictionary<string, MethodInfo> CreateMethodInfoCache(Type targetType) {
		var cache = new Dictionary<string, MethodInfo>();
		methodInfoCache.Add(targetType, cache);

		foreach (var method in Enum.GetNames(typeof(CallableMethodNames))) {
			var methodInfo = targetType.GetMethod(method, BindingFlags.Instance | BindingFlags.Public);
			if (methodInfo != null)
				cache.Add(method, methodInfo);
		}

		return cache;
	}

	/// <summary>
	/// aktualisiert ggf. alle Kontrolle bzw. Menüelemente, die dem Command angemeldet sind
	/// </summary>
	/// <param name="propertyName">der Name der zu setzenden Command-Eigenschaft</param>
	/// <param name="value">der Wert, der gesetzt werden soll</param>
	protected void UpdateAllTargets(string propertyName, object value) {
		// jedem Target die angeforderte Property setzen
		foreach (var target in this.targets) {
			this.UpdateProperty(target, propertyName, value);
		}
		// CanExecuteChanged is raised after every push, not only after Enabled changes. It is
		// raised even when there are no targets.
		this.OnCanExecuteChanged();
	}

	private void UpdateAllTargets(UpdatableProperty property, object value) {
		this.UpdateAllTargets(property.ToString(), value);
	}
	#endregion

	#region Private Members

	/// <summary>
	/// Resolved once per instance on first use.
	/// </summary>
	private PropertyDescriptorCollection UpdatableCommandProperties => this.updatableCommandProperties ?? (this.updatableCommandProperties = CommandPropertyCache.GetUpdatableProperties<CommandBase>(this));

	private static readonly ICollection<Type> textBoxTypes = new[] { typeof(TextBoxBase), typeof(TextEdit) };
	private static readonly ICollection<Type> gridTypes = new[] { typeof(GridControl), typeof(TreeList) };
	private static readonly Regex regExParenthesis = new Regex(@"\([^)]*\)", RegexOptions.Compiled);
	/// <summary>
	/// Shared by all commands and keyed by target type.
	/// </summary>
	private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodInfoCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

	private static bool IsTextBoxType(Type targetType) {
		return textBoxTypes.Any(type => type.IsAssignableFrom(targetType));
	}

	private static bool IsGridType(Type targetType) {
		return gridTypes.Any(type => type.IsAssignableFrom(targetType));
	}

	private static bool IsSpecialControlType(Type targetType) {
		return IsTextBoxType(targetType) || IsGridType(targetType);
	}

	/// <summary>
	/// hängt die EventHandler aller Ereignisse des Ziels dynamisch an
	/// </summary>
	protected virtual void AddEventHandlers(Component target) {
		if (target == null) throw new ArgumentNullException(nameof(target));

		// Default: Event "Click" für alle Typen, die nicht über extra registrierte Handler gefangen werden
		if (IsTextBoxType(target.GetType())) { // TextBox-Typen
			this.AddKeyPressEventHandler(target);

			if (target is DevExpress.XtraEditors.PopupBaseEdit popupEdit)
				popupEdit.CloseUp += this.popupEdit_CloseUp;
		}
		else if (IsGridType(target.GetType())) { // Grid-Typen
			if (target is GridControl)
				AddEventHandler(ConnectedEvents.DoubleClick, target, new EventHandler(this.grid_DoubleClick));
			else
				AddEventHandler(ConnectedEvents.DoubleClick, target, new EventHandler(this.treeList_DoubleClick));

			this.AddKeyPressEventHandler(target);
		}
		else {  // alle anderen Typen
			AddEventHandler(ConnectedEvents.Click, target, new EventHandler(this.target_Click));
		}
		AddEventHandler(ConnectedEvents.CheckStateChanged, target, new EventHandler(this.target_CheckStateChanged));

		// Sonderfälle
		if (target is ToolBarButton toolBarButton) {
			toolBarButton.Parent.ButtonClick += this.toolbar_ButtonClick;
		}
		if (target is DevExpress.XtraBars.BarItem barItem) {
			barItem.ItemClick += this.barItem_ItemClick;
		}
		if (target is DevExpress.XtraNavBar.NavBarItem navBarItem) {
			navBarItem.LinkClicked += this.navBarItem_ItemClick;
		}
	}

	private static void AddEventHandler(ConnectedEvents eventName, Component target, Delegate handler) {
		target.GetType().GetEvent(eventName.ToString())?.AddEventHandler(target, handler);
	}

	private void AddKeyPressEventHandler(Component target) {
		AddEventHandler(ConnectedEvents.KeyPress, target, new KeyPressEventHandler(this.target_KeyPress));
	}

	/// <summary>
	/// entfernt alle EventHandler, die durch AddEventHandlers zugewiesen wurden
	/// </summary>
	protected virtual void RemoveEventHandlers(Component target) {
		if (target == null) throw new ArgumentNullException(nameof(target));

		if (IsTextBoxType(target.GetType())) { // TextBox-Typen
			this.RemoveKeyPressEventHandler(target);

			if (target is DevExpress.XtraEditors.PopupBaseEdit popupEdit)
				popupEdit.CloseUp -= this.popupEdit_CloseUp;
		}
		else if (IsGridType(target.GetType())) { // Grid-Typen
			// The delegates are built fresh but compare equal by target and method, so removing
			// them detaches the handlers added in AddEventHandlers.
			if (target is GridControl)
				RemoveEventHandler(ConnectedEvents.DoubleClick, target, new EventHandler(this.grid_DoubleClick));
			else
				RemoveEventHandler(ConnectedEvents.DoubleClick, target, new EventHandler(this.treeList_DoubleClick));

			this.RemoveKeyPressEventHandler(target);
		}
		else {  // alle anderen Typen
			RemoveEventHandler(ConnectedEvents.Click, target, new EventHandler(this.target_Click));
		}
		RemoveEventHandler(ConnectedEvents.CheckStateChanged, target, new EventHandler(this.target_CheckStateChanged));

		// Sonderfälle
		if (target is ToolBarButton toolBarButton) {
			toolBarButton.Parent.ButtonClick -= this.toolbar_ButtonClick;
		}
		if (target is DevExpress.XtraBars.BarItem barItem) {
			barItem.ItemClick -= this.barItem_ItemClick;
		}
		if (target is DevExpress.XtraNavBar.NavBarItem navBarItem) {
			navBarItem.LinkClicked -= this.navBarItem_ItemClick;
		}
	}

	private static void RemoveEventHandler(ConnectedEvents eventName, Component target, Delegate handler) {
		target.GetType().GetEvent(eventName.ToString())?.RemoveEventHandler(target, handler);
	}

	private void RemoveKeyPressEventHandler(Component target) {
		RemoveEventHandler(ConnectedEvents.KeyPress, target, new KeyPressEventHandler(this.target_KeyPress));
	}

	private void toolbar_ButtonClick(object sender, ToolBarButtonClickEventArgs e) {
		if (this.targets.Contains(e.Button))
			ExecuteCommand();
	}

	private void target_Click(object sender, EventArgs e) {
		ExecuteCommand();
	}

	private void grid_DoubleClick(object sender, EventArgs e) {
		var gridControl = (GridControl)sender;
		// A double-click counts only while the grid has focus and the current mouse position hits
		// a row cell of a focused GridView. Headers, empty space and other view types are ignored.
		if (!gridControl.ContainsFocus)
			return;

		if (gridControl.FocusedView is not GridView gridView)
			return;

		var controlMousePoint = gridControl.PointToClient(Control.MousePosition);
		if (gridView.CalcHitInfo(controlMousePoint).InRowCell)
			ExecuteCommand();
	}

	private void treeList_DoubleClick(object sender, EventArgs e) {
		var treeList = (TreeList)sender;
		if (!treeList.ContainsFocus)
			return;

		var controlMousePoint = treeList.PointToClient(Control.MousePosition);
		// Only a hit on a cell executes. Double-clicks on node buttons, headers or empty space do
		// not.
		if (treeList.CalcHitInfo(controlMousePoint).HitInfoType == DevExpress.XtraTreeList.HitInfoType.Cell)
			ExecuteCommand();
	}

	private void barItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
		this.ExecuteCommand();
	}

	private void navBarItem_ItemClick(object sender, DevExpress.XtraNavBar.NavBarLinkEventArgs e) {
		this.ExecuteCommand();
	}

	void target_KeyPress(object sender, KeyPressEventArgs e) {
		// Enter ('\r') runs the command, but not when that Enter just closed a popup of a
		// PopupBaseEdit with a normal close, unless ShouldExecuteInOpenPopups is set. The flag is
		// cleared after every key press, so it suppresses at most the one key press that follows a
		// close.
		if (e.KeyChar == '\r' && (this.ShouldExecuteInOpenPopups || !this.wasPopupClosed)) {
			this.ExecuteCommand();
		}
		this.wasPopupClosed = false;
	}

	void popupEdit_CloseUp(object sender, DevExpress.XtraEditors.Controls.CloseUpEventArgs e) {
		// Only a normal close marks the next Enter as belonging to the popup. Closes by cancel or
		// other modes leave Enter free to execute.
		if (e.CloseMode == DevExpress.XtraEditors.PopupCloseMode.Normal)
			this.wasPopupClosed = true;
	}

	void target_CheckStateChanged(object sender, EventArgs e) {
		// The CheckState is read by reflection, so any target exposing a CheckState property can
		// feed it back. Writing it to the command pushes it to all other targets, and the equality
		// check in the setter stops the echo from looping.
		if (sender?.GetType().GetProperty("CheckState")?.GetValue(sender, null) is CheckState sendersCheckState)
			this.CheckState = sendersCheckState;
	}
	#endregion

	#region Execution
	/// <summary>
	/// Führt die von diesem Command gekapselte Aktion aus
	/// </summary>
	public void ExecuteCommand(object parameter = null) {
		this.TryExecute(parameter);
	}

	/// <summary>
	/// Order matters. Refresh the provider, check enabled, BeforeCommand, post pending edits,
	/// Executing on the command and then on the provider, Execute, provider Executed, own Executed.
	/// A disabled command returns before BeforeCommand, so no Before/After pair is raised. Every
	/// later exit, including cancel and rethrow, passes through the finally and raises
	/// AfterCommand.
	/// </summary>
	internal TryExecuteCommandResult TryExecute(object parameter = null) {
		// erzwingen, dass der CommandProvider aktualisiert wird (es kann sein, dass Data Binding den CommandProvider.ViewModel noch nicht gefüllt hat, aber bereits auf das Execute reagiert wird)
		this.CommandProvider?.OnUpdate(false);
		if (!this.IsEffectiveEnabled) return TryExecuteCommandResult.Disabled;

		var monitor = this.DoBeforeCommand();
		try {
			// Pending edits in bound editors are posted before any handler runs, so the view model
			// already holds values that are still being typed.
			if (this.HasViewModel && this.MustPostPendingEdits)
				this.CommandProvider.ViewModel.TryPostPendingEdits();

			var eventArgs = new CancelEventArgs();
			this.OnExecuting(eventArgs);
			// Each side can cancel. The provider sees the same CancelEventArgs, so a cancel set by
			// the command's own handlers returns before the provider is asked.
			if (eventArgs.Cancel)
				return TryExecuteCommandResult.Canceled;

			// Executing auf CommandProvider (falls vorhanden) und auf CommandProviderContainer ausführen
			this.CommandProvider?.OnExecuting(this, eventArgs);
			if (eventArgs.Cancel)
				return TryExecuteCommandResult.Canceled;

			// jetzt das Command ausführen		
			var executeEventArgs = new ExecuteEventArgs() { Parameter = parameter };
			this.OnExecute(executeEventArgs);

			// zusätzlich bei CommandProvider und CommandProviderContainer die Executed-Methode aufrufen
			this.CommandProvider?.OnExecuted(this, executeEventArgs);

			// eventuelle Executed-Events abarbeiten
			this.OnExecuted(executeEventArgs);
		}
		catch (Exception ex) {
			var errorEventArgs = new ErrorEventArgs(ex);
			this.OnError(errorEventArgs);
			this.CommandProvider?.OnError(this, errorEventArgs);
			// Both error handlers share one ErrorEventArgs. The exception is rethrown only when
			// neither marked it handled. A handled error still falls through to return Executed.
			if (!errorEventArgs.WasHandled)
				throw;
		}
		finally {
			this.DoAfterCommand(monitor);
		}

		return TryExecuteCommandResult.Executed;
	}
	#endregion

	#region Keyboard Support
	bool IJaltaliaCommand.TryHandleKeyPressed(Keys keys) {
		return this.TryHandleKeyPressed(keys);
	}

	/// <summary>
	/// prüft, ob die Tastenkombination TextBox-Handling erfordert; führt OnExecute aus, wenn der Tastencode im Command registriert wurde; gibt true/false zurück,
	/// je nach dem, ob die Tastenkombination im Command registriert war
	/// </summary>
	/// <param name="keys">die Tastenkombination, die gedrückt wurde</param>
	/// <returns>true, wenn das KeyboardCommand ausgeführt wurde, false sonst</returns>
	protected internal bool TryHandleKeyPressed(Keys keys) {
		// Matches either shortcut exactly, including modifiers. A disabled command does not claim
		// the key, so it stays free for other handlers.
		if (keys != this.ShortcutKeys && keys != this.SecondaryShortcutKeys)
			return false;
		if (!this.IsEffectiveEnabled)
			return false;
		// The keyboard path toggles Checked before executing, so Execute handlers already see the
		// new state.
		if (this.CheckOnClick)
			this.Checked = !this.Checked;

		this.ExecuteCommand();
		return true;
	}
	#endregion

	#region Enabled (incl. IsTargetReady, HasPermission)
	/// <summary>
	/// die "Enabled"-Eigenschaft des Commands
	/// </summary>
	[Description("aktiviert/deaktiviert das Command"), DefaultValue(true), UpdatablePropertyAttribute, Bindable(true), Category("Appearance")]
	public bool Enabled {
		get { return this.enabled; }
		set {
			if (value != this.enabled) {
				this.enabled = value;
				this.RefreshEnabled(true);
			}
		}
	}

	private bool? lastEffectiveEnabled;

	/// <summary>
	/// liefert true, wenn das Command aktiviert und bereit ist
	/// </summary>
	[Browsable(false)]
	protected internal virtual bool IsTargetReady { get { return true; } }

	/// <summary>
	/// Soll beim Enabled- und beim Execute-Check die Rechteprüfung durchgeführt werden?
	/// </summary>
	[DefaultValue(true), Description("gibt an, ob das Command Rechteprüfungen durchführen soll")]
	public bool IsPermissionCheckEnabled { get; set; }

	/// <summary>
	/// liefert false, wenn für diese Aktion ein Berechtigungsfehler vorliegt
	/// </summary>
	[Browsable(false)]
	protected virtual bool HasPermission => true;

	/// <summary>
	/// liefert den internen Berechtigungsnamen des Commands
	/// </summary>
	[Browsable(false)]
	protected internal virtual string PermissionName => null;

	/// <summary>
	/// wird beim Anlegen vorhandener Berechtigungen / Rollen ... aufgerufen
	/// </summary>
	[MayOmitBaseMethodCall]
	public virtual void RefreshPermission() {
	}

	/// <summary>
	/// liefert Enabled und IsTargetReady
	/// </summary>
	[UpdatablePropertyAttribute(AlternateTargetPropertyNames = "Enabled")]
	public bool IsEffectiveEnabled {
		// In design mode this is always true, so designer controls never appear disabled. The
		// permission check counts only while IsPermissionCheckEnabled is set.
		get { return EnvironmentHelper.IsDesignMode || (this.Enabled && this.IsTargetReady && (!this.IsPermissionCheckEnabled || this.HasPermission)); }
	}

	void IJaltaliaCommand.ContainerControlLoaded() {
		this.ContainerControlLoaded();
	}

	/// <summary>
	/// wird vom CommandProviderContainer aufgerufen, wenn das ContainerControl geladen wurde
	/// </summary>
	protected void ContainerControlLoaded() {
		// Targets aktualisieren
		this.UpdateTargetImages();

		// SuperTip aktualisieren
		if (EnvironmentHelper.IsRuntimeMode)
			this.UpdateSuperTip();
	}

	private void UpdateSuperTip() {
		var shortcutText = this.ShortcutText;

		// Titel
		var titleText = StringExtensions.IsNullOrEmpty(this.TooltipTitle) ? this.Text : this.TooltipTitle;
		if (!StringExtensions.IsNullOrEmpty(titleText) && CommandProvider.SuperToolTipOptions.HasFlag(SuperToolTipOptions.ShowTextInTitle))
			this.SuperTip.SetTitle(titleText);

		// Tooltip
		var extendedTooltip = this.ExtendedTooltip;
		if (!StringExtensions.IsNullOrEmpty(extendedTooltip) && CommandProvider.SuperToolTipOptions.HasFlag(SuperToolTipOptions.ShowTooltipInBody))
			this.SuperTip.SetBody(extendedTooltip);

		// Shortcut
		if (!StringExtensions.IsNullOrEmpty(shortcutText)) {
			// im Titel
			if (CommandProvider.SuperToolTipOptions.HasFlag(SuperToolTipOptions.ShowShortcutInTitle))
				this.SuperTip.SetTitle(GetEffectiveTooltipText(superTip.GetTitle(), shortcutText));
			// im Footer
			if (CommandProvider.SuperToolTipOptions.HasFlag(SuperToolTipOptions.ShowShortcutInFooter))
				this.SuperTip.SetFooter(GetEffectiveTooltipText(string.Empty, shortcutText));
		}
	}

	/// <summary>
	/// liefert den längeren Tooltip (ggf. mit dem Berechtigungsnamen)
	/// </summary>
	string ExtendedTooltip {
		get {
			// With extended tooltips on, the permission name follows the tooltip after a blank
			// line. An empty tooltip yields the permission name alone, which may be null.
			if (!EntitySupport.FormManager.ExtendTooltips) return this.Tooltip;

			var tooltip = this.Tooltip;
			return StringExtensions.IsNullOrEmpty(tooltip)
				? this.PermissionName
				// tooltip && permissionName
				: tooltip + Environment.NewLine + Environment.NewLine + this.PermissionName;
		}
	}

	/// <summary>
	/// hängt die Tastenkürzel-Message an
	/// </summary>
	private static string GetEffectiveTooltipText(string tooltipText, string shortcutText) {
		// Every "(...)" group is removed from the existing text before the shortcut is appended.
		// For example, "Save (Ctrl+S)" with shortcut "(Ctrl+S)" yields "Save (Ctrl+S)" again
		// instead of doubling it. Parenthesised parts of the title itself are removed too.
		if (StringExtensions.IsNullOrEmpty(tooltipText)) return shortcutText;

		// entferne evtl. bestehende Klammer aus Tooltip-Text
		tooltipText = regExParenthesis.Replace(tooltipText, string.Empty).TrimEnd();
		return tooltipText + " " + shortcutText;
	}
	#endregion Enabled (incl. IsTargetReady, HasPermission)

	#region Images
	void IJaltaliaCommand.UpdateTargetImages() {
		this.UpdateTargetImages();
	}

	/// <summary>
	/// aktualisiert die Bilder der Controls, die an dieses Command gebunden sind
	/// </summary>
	protected void UpdateTargetImages() {
		// die Images aller Targets setzen
		this.UpdateAllTargets(UpdatableProperty.TargetImage, this.TargetImage);
		this.UpdateAllTargets(UpdatableProperty.TargetLargeImage, this.TargetLargeImage);
		this.UpdateAllTargets(UpdatableProperty.TargetTouchImage, this.TargetTouchImage);
	}


	internal Image GetTargetImage(Image commandImage, Image defaultImage) {
		if (commandImage != null) {
			// An explicitly set image is withheld (null) until the provider is initialized.
			// Default images are not withheld. With UseDefaultImage off and no own image, targets
			// get null.
			if (this.CommandProvider != null && !this.CommandProvider.IsInitialized) return null;
			return commandImage;
		}

		// sonst ggf. das Standard-Image verwenden
		return this.useDefaultImage ? defaultImage : null;
	}
	#endregion
	#region Commandspezifische Initialisierung
	void IJaltaliaCommand.InitializeDomainSpecificProperties() {
		this.InitializeDomainSpecificPropertiesCore();
	}

	/// <summary>
	/// wird von IJaltaliaCommand.InitializeDomainSpecificProperties aufgerufen
	/// </summary>
	[MayOmitBaseMethodCall]
	protected virtual void InitializeDomainSpecificPropertiesCore() { }

	#endregion

	#region CallableMethodName
	/// <summary>
	/// The member names are the public method names looked up on targets. Renaming one changes
	/// which method is called.
	/// </summary>
	private enum CallableMethodNames {
		BeginUpdate = 0,
		EndUpdate = 1,
	}
	#endregion CallableMethodName

	#region SpecialControlsDoNotTouchPropertyNames
	/// <summary>
	/// The member names are compared with command property names. They must match exactly to take
	/// effect.
	/// </summary>
	private enum SpecialControlsDoNotTouchPropertyNames {
		Enabled,
		IsEffectiveEnabled,
		SuperTip,
		Text,
		Tooltip,
	}
	#endregion SpecialControlsDoNotTouchPropertyNames

	#region UpdatableProperty
	/// <summary>
	/// Each name is used via ToString as the command property name and cache key. It must match a
	/// property carrying UpdatablePropertyAttribute.
	/// </summary>
	private enum UpdatableProperty {
		Checked,
		CheckState,
		CheckOnClick,
		Enabled,
		ShortcutKeys,
		TargetImage,
		TargetLargeImage,
		TargetTouchImage,
		Text,
		Visible,
		Visibility,
	}
	#endregion UpdatableProperty

	#region ConnectedEvents
	/// <summary>
	/// The member names are looked up as event names on the target types.
	/// </summary>
	private enum ConnectedEvents {
		CheckStateChanged,
		KeyPress,
		Click,
		DoubleClick,
		CheckState,
	}
	#endregion
}
