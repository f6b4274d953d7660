/*
 * Commit and rollback commands for the view model's data context, sharing a base class that
 * decides when they are enabled. IsTargetReady is true when CloseFormAfterExecute is set, or when
 * a view model exists and has changes. OnExecute re-checks only the change condition
 * (TargetReadyCore), so a command that is enabled just to close the form runs without touching the
 * data. OnExecuted then asks the view model to close the form when configured. Shortcut keys start
 * as class constants in the constructor and are replaced by ShortcutKeysManager values in
 * InitializeDomainSpecificPropertiesCore.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;

using Jaltalia.ComponentModel;

using Jaltalia.Windows.Forms.Commands.Shortcuts;

namespace Jaltalia.Windows.Forms.Commands
{
  public abstract class DataContextCommandBase : CommandBase
  {
    [Description("Nach der Ausführung automatisch das Formular schließen.")]
    [Category("Behavior")]
    [DefaultValue(false)]
    public bool CloseFormAfterExecute { get; set; }

    /// <summary>
    /// With CloseFormAfterExecute set, the command stays enabled even without a view model or
    /// changes, so the user can still close the form when nothing was edited.
    /// </summary>
    protected internal override bool IsTargetReady
    {
      get
      {
        return CloseFormAfterExecute || TargetReadyCore;
      }
    }

    protected DataContextCommandBase() : base()
    { }

    /// <summary>
    /// The &amp;&amp; short-circuits, so ViewModelChecked is read only after HasViewModel is true.
    /// </summary>
    protected bool TargetReadyCore
    {
      get
      {
        return
          HasViewModel && ViewModelChecked.HasChanges;
      }
    }
  }

  [ToolboxItem(false)]
  public sealed class DataContextCommitCommand : DataContextCommandBase
  {
    public DataContextCommitCommand() : base()
    {
      Text = CommandResources.DataContextCommit;
      Tooltip = CommandResources.DataContextCommitTooltip;
      DefaultImage = FormImages.ImageContextCommit;
      DefaultLargeImage = FormImages.ImageContextCommit32;
      ShortcutKeys = DefaultShortcut;
      SecondaryShortcutKeys = SecondaryDefaultShortcut;
    }

    /// <summary>
    /// These constants match the DefaultValue attributes on the shortcut properties, so the
    /// designer treats them as defaults; change both together.
    /// </summary>
    internal const Keys DefaultShortcut = Keys.S | Keys.Control;
    internal const Keys SecondaryDefaultShortcut = Keys.None;

    /// <summary>
    /// Replaces the constructor defaults with the configured Primary and Secondary shortcuts from
    /// ShortcutKeysManager.
    /// </summary>
    protected override void InitializeDomainSpecificPropertiesCore()
    {
      base.InitializeDomainSpecificPropertiesCore();

      ShortcutKeys = ShortcutKeysManager.Primary.DataContextCommit;
      SecondaryShortcutKeys = ShortcutKeysManager.Secondary.DataContextCommit;
    }

    [Description("Tastenkürzel zum Ausführen des Commands")]
    [DefaultValue(Keys.S | Keys.Control)]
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
    /// The commit runs only when changes exist; base.OnExecute runs after it.
    /// </summary>
    protected override void OnExecute(ExecuteEventArgs e)
    {
      // TargetReady hier nicht prüfen, weil CloseFormAfterExecute u.U. unabhängig davon sein soll.

      if (TargetReadyCore)
      {
        ViewModelChecked.DataContext.Commit(ReleaseLocks);
      }

      base.OnExecute(e);
    }

    protected override void OnExecuted(ExecuteEventArgs e)
    {
      base.OnExecuted(e);
      
      // HasViewModel is checked because CloseFormAfterExecute can enable the command without a
      // view model.
      if (CloseFormAfterExecute && HasViewModel)
      {
        ViewModelChecked.TryCloseForm();
      }
    }

    [DefaultValue(false)]
    [Description("Locks beim Commit freigeben")]
    public bool ReleaseLocks { get; set; }
  }

  [ToolboxItem(false)]
  public sealed class DataContextRollbackCommand : DataContextCommandBase
  {
    public DataContextRollbackCommand() : base()
    {
      Text = CommandResources.DataContextRollback;
      Tooltip = CommandResources.DataContextRollbackTooltip;
      DefaultImage = FormImages.ImageContextRollback;
      DefaultLargeImage = FormImages.ImageContextRollback32;
      ShortcutKeys = DefaultShortcut;
      SecondaryShortcutKeys = SecondaryDefaultShortcut;
    }

    internal const Keys DefaultShortcut = Keys.None;
    internal const Keys SecondaryDefaultShortcut = Keys.None;

    protected override void InitializeDomainSpecificPropertiesCore()
    {
      base.InitializeDomainSpecificPropertiesCore();

      ShortcutKeys = ShortcutKeysManager.Primary.DataContextRollback;
      SecondaryShortcutKeys = ShortcutKeysManager.Secondary.DataContextRollback;
    }

    protected override void OnExecute(ExecuteEventArgs e)
    {
      if (TargetReadyCore)
      { 
        // Unlike the commit, the rollback is called on the view model itself, not on its
        // DataContext.
        ViewModelChecked.Rollback(ReleaseLocks);
      }

      base.OnExecute(e);
    }

    protected override void OnExecuted(ExecuteEventArgs e)
    {
      base.OnExecuted(e);

      // HasViewModel comes first because MustCloseForm may read ViewModelChecked.HasRootEntity.
      if (HasViewModel && MustCloseForm)
      {
        ViewModelChecked.TryCloseForm();
      }
    }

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
    /// &amp;&amp; binds tighter than ||, so this reads CloseFormAfterExecute ||
    /// (CloseFormIfRootEntityIsNull &amp;&amp; !HasRootEntity). Example: false, true and no root
    /// entity give true, so the form closes after the rollback.
    /// </summary>
    private bool MustCloseForm
    {
      get
      {
        return
          CloseFormAfterExecute
          || CloseFormIfRootEntityIsNull && !ViewModelChecked.HasRootEntity;
      }
    }

    [DefaultValue(false)]
    [Description("Locks beim Rollback freigeben")]
    public bool ReleaseLocks { get; set; }

    /// <summary>
    /// Checked only after the rollback in OnExecuted; it does not enable the command by itself.
    /// </summary>
    [Description("Formular automatisch schließen, falls keine RootEntity geladen ist.")]
    [Category("Behavior")]
    [DefaultValue(false)]
    public bool CloseFormIfRootEntityIsNull { get; set; }
  }
}
