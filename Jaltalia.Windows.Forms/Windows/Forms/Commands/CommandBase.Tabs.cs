using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;

using Jaltalia.Windows.Forms.Commands.Shortcuts;

namespace Jaltalia.Windows.Forms.Commands
{
  /// <summary>
  /// Steps the active TabControl one tab back. With Wrap set, it moves from the first tab to the
  /// last.
  /// </summary>
  [ToolboxItem(false)]
  public sealed class PreviousTabCommand : TabCommandBase
  {
    /// <summary>
    /// The constructor sets the compile-time defaults. InitializeDomainSpecificPropertiesCore later
    /// replaces them with the values from ShortcutKeysManager.
    /// </summary>
    public PreviousTabCommand()
    {
      Text = CommandResources.NavigatePrevious;
      DefaultImage = FormImages.ImageNavigatePrevious;
      DefaultLargeImage = FormImages.ImageNavigatePrevious32;
      ShortcutKeys = DefaultShortcut;
      SecondaryShortcutKeys = SecondaryDefaultShortcut;
    }

    /// <summary>
    /// Keys.None means the command has no keyboard shortcut unless one is configured. The
    /// DefaultValue attributes on the shortcut properties must stay equal to these constants.
    /// </summary>
    internal const Keys DefaultShortcut = Keys.None;
    internal const Keys SecondaryDefaultShortcut = Keys.None;

    /// <summary>
    /// Runs after construction and overrides the constructor defaults with the shortcuts configured
    /// for PreviousTab.
    /// </summary>
    protected sealed override void InitializeDomainSpecificPropertiesCore()
    {
      base.InitializeDomainSpecificPropertiesCore();

      ShortcutKeys = ShortcutKeysManager.Primary.PreviousTab;
      SecondaryShortcutKeys = ShortcutKeysManager.Secondary.PreviousTab;
    }

    protected override void OnExecute(ExecuteEventArgs e)
    {
      base.OnExecute(e);
      // Passing false makes the step -1. SelectNextTab also handles wrapping and the
      // missing-target case.
      SelectNextTab(false);
    }

    /// <summary>
    /// This override exists only to attach designer attributes. The value is still stored by the
    /// base class.
    /// </summary>
    [Description("Tastenkürzel zum Ausführen des Commands")]
    [DefaultValue(Keys.None)]
    [UpdatableProperty]
    public sealed override Keys ShortcutKeys
    {
      get
      {
        return base.ShortcutKeys;
      }
      set
      {
        base.ShortcutKeys = value;
      }
    }

    [Description("Zusätzliches Tastenkürzel zum Ausführen des Commands")]
    [DefaultValue(Keys.None)]
    public sealed override Keys SecondaryShortcutKeys
    {
      get
      {
        return base.SecondaryShortcutKeys;
      }
      set
      {
        base.SecondaryShortcutKeys = value;
      }
    }

    /// <summary>
    /// On the first tab (index 0) the command is only ready when Wrap is on. Otherwise there is no
    /// earlier tab to go to. The base check, which includes ValidateTab, is evaluated first.
    /// </summary>
    protected internal sealed override bool IsTargetReady
    {
      get
      {
        return base.IsTargetReady && (Wrap || EffectiveTarget.SelectedIndex > 0);
      }
    }
  }

  /// <summary>Blendet das angegebene <see cref="UserControl"/> im angegebenen <see cref="ParentControl"/> ein.</summary>
  /// <remarks>
  /// <para>Das anzuzeigende <see cref="UserControl"/> wird zur Laufzeit erstellt;
  /// es kann entweder per <see cref="Type"/> für den <see cref="ControlType"/>, oder von
  /// einer von der Basisklasse abgeleiteten Klasse in der <see cref="CreateControl"/>-Methode
  /// erstellt werden.</para>
  /// </remarks>
  [ToolboxItem(false)]
  public class ShowUserControlCommand : ExplicitPermissionCommandBase
  {
    /// <summary>Erstellt einen neue Instanz der <see cref="ShowUserControlCommand"/>-Klasse.</summary>
    public ShowUserControlCommand() : base()
    {
      DefaultImage = FormImages.ImageUserControl;
    }

    /// <see cref="ControlType"/>
    [Browsable(true)]
    [Description("Typ des zu erstellenden Controls")]
    [TypeConverter(typeof(Jaltalia.ComponentModel.UserControlTypeConverter))]
    [DefaultValue(null)]
    public Type ControlType { get; set; }

    /// <see cref="ParentControl"/>
    [Browsable(true)]
    [Description("Control auf dem das untergeordnete Control erstellt wird")]
    [DefaultValue(null)]
    public Control ParentControl
    {
      get
      {
        return parentControl;
      }
      set
      {
        // Assigning the same control again has no effect.
        if (parentControl == value) { return; }

        parentControl = value;
      }
    }

    private Control parentControl;

    /// <summary>Führt den im Command gespeicherten Code aus.</summary>
    /// <param name="e">Argumente zur Komamndoausführung.</param>
    /// <exception cref="InvalidOperationException">Das Control auf dem das untergeordnete Control erstellt wird ist null.</exception>
    protected override void OnExecute(ExecuteEventArgs e)
    {
      base.OnExecute(e);

      // Checked before anything is cleared, so a missing host leaves the current content
      // untouched.
      if (ParentControl == null) { throw new InvalidOperationException(JaltaliaErrors.EmptyProperty.FormatWith(this, "ParentControl")); }

      // Every existing child of the host is removed, so the host shows only the newly created
      // control. The removed controls are disposed here.
      Control[] removedControls = new Control[ParentControl.Controls.Count];
      ParentControl.Controls.CopyTo(removedControls, 0);
      ParentControl.Controls.Clear();
      foreach (Control removedControl in removedControls) { removedControl.Dispose(); }
      // CreateControl runs after the Clear. If it throws, the host is left empty.
      ParentControl.Controls.Add(CreateControl());
    }

    /// <summary>Erstellt das anzuzeigende Control.</summary>
    /// <remarks>
    /// <para>Wenn diese Methode in abgeleiteten Klassen überschrieben wird, muss diese Klasse keinen <see cref="ControlType"/> definieren.</para>
    /// </remarks>
    /// <returns>Instanz des anzuzeigenden Controls, ungleich <c>null</c> (<c>Nothing</c> in Visual Basic).</returns>
    /// <exception cref="InvalidOperationException">Der <see cref="ControlType"/> ist null.</exception>
    protected virtual Control CreateControl()
    {
      // A subclass that overrides CreateControl bypasses this check and may leave ControlType
      // null.
      if (ControlType == null) { throw new InvalidOperationException(JaltaliaErrors.EmptyProperty.FormatWith("ShowUserControlCommand", "ControlType")); }

      try
      {
        // Requires a public parameterless constructor on ControlType. The cast throws
        // InvalidCastException if the type is not a Control.
        return (Control)Activator.CreateInstance(ControlType);
      }
      catch(System.Reflection.TargetInvocationException ex)
      {
        // Exceptions thrown inside the control's constructor arrive wrapped in
        // TargetInvocationException. They are rethrown via WrapWithInnerException so callers see
        // the constructor's failure rather than the reflection wrapper.
        throw ex.WrapWithInnerException();
      }
    }
  }

  /// <summary>Stellt die Basisklasse für TabControl-Navigationsbefehle retour.</summary>
  public abstract class TabCommandBase : ActiveControlCommandBase<TabControl>
  {
    /// <summary>Erstellt eine neue Instanz der <see cref="TabCommandBase"/>-Klasse.</summary>
    protected TabCommandBase() : base()
    { }

    /// <see cref="Wrap" />
    [DefaultValue(false)]
    [Description("Navigieren hinter das letzte bzw. vor das erste Tab erlauben")]
    public bool Wrap { get; set; }


    /// <summary>
    /// Moves the selection by one tab. Example with TabCount 3: forward from index 2 goes to 0 only
    /// when Wrap is set, and otherwise nothing changes. A missing target is silently ignored.
    /// </summary>
    protected void SelectNextTab(bool forward)
    {
      TabControl mTabControl = EffectiveTarget;
      if (mTabControl == null) { return; }

      int step = forward ? 1 : -1;

      // The normal case: the neighbouring index lies inside 0..TabCount-1.
      if (mTabControl.SelectedIndex + step >= 0 && mTabControl.SelectedIndex + step < mTabControl.TabCount)
      {
        mTabControl.SelectedIndex += step;
      }
      else if (mTabControl.SelectedIndex + step < 0 && Wrap)
      {
        // Backward wrap from the first tab to the last.
        mTabControl.SelectedIndex = mTabControl.TabCount - 1;
      }
      else if (mTabControl.SelectedIndex + step >= mTabControl.TabCount && Wrap)
      {
        // Forward wrap from the last tab to the first.
        mTabControl.SelectedIndex = 0;
      }
    }

    /// <summary>Tritt ein, wenn vor dem Wechsel zum neuen Tab geprüft wird, ob der Wechsel erlaubt ist.</summary>
    public event EventHandler<ValidateTabEventArgs> ValidateTab;

    /// <summary>
    /// With no subscribers, a tab change is always allowed. Handlers get the currently selected
    /// page, which can be null when there is no target. They veto by setting TabChangeAllowed to
    /// false.
    /// </summary>
    private bool OnValidateTab()
    {
      if (ValidateTab != null)
      {
        TabPage tabPage = null;
        TabControl ctrl = EffectiveTarget;
        if (ctrl != null) tabPage = ctrl.SelectedTab;

        ValidateTabEventArgs e = new ValidateTabEventArgs(tabPage);
        ValidateTab(this, e);
        return e.TabChangeAllowed;
      }

      return true;
    }

    /// <summary>
    /// ValidateTab is raised every time readiness is queried, not only when the tab actually
    /// changes. Handlers should therefore have no side effects.
    /// </summary>
    protected internal override bool IsTargetReady
    {
      get
      {
        return base.IsTargetReady && OnValidateTab();
      }
    }
  }

  /// <summary>
  /// Carries the currently selected page to ValidateTab handlers. TabChangeAllowed starts as true,
  /// so a handler must set it to false to block the change.
  /// </summary>
  [ToolboxItem(false)]
  public sealed class ValidateTabEventArgs : EventArgs
  {
    public ValidateTabEventArgs(TabPage tabPage)
    {
      TabChangeAllowed = true;
      TabPage = tabPage;
    }

    /// <summary>Gibt einen Wert zurueck, der anzeigt, ob der Wechsel des TabPages erlaubt ist.</summary>
    public bool TabChangeAllowed { get; set; }

    public TabPage TabPage { get; private set; }
  }
}
