/*
 * Editing commands for the active text box: copy, cut, paste, select all and undo. Each command
 * acts on EffectiveTarget, the TextBoxBase supplied by ActiveControlCommandBase. Every class
 * follows the same pattern. The constructor sets text, tooltip, images and the default shortcut
 * constants. InitializeDomainSpecificPropertiesCore then replaces these with the
 * ShortcutKeysManager values. OnExecute calls the base first and then the matching TextBoxBase
 * method, and IsTargetReady adds a command-specific condition on top of the base readiness. All
 * five return false from MustPostPendingEdits.
 */
using System.ComponentModel;
using System.Windows.Forms;

using Jaltalia.Windows.Forms.Commands.Shortcuts;

namespace Jaltalia.Windows.Forms.Commands
{
  [ToolboxItem(false)]
  public sealed class TextBoxCopyCommand : ActiveControlCommandBase<TextBoxBase>
  {
    public TextBoxCopyCommand()
    {
      Text = CommandResources.EditCopy;
      Tooltip = CommandResources.EditCopyTooltip;
      DefaultImage = FormImages.ImageEditCopy;
      DefaultLargeImage = FormImages.ImageEditCopy32;
      ShortcutKeys = DefaultShortcut;
      SecondaryShortcutKeys = SecondaryDefaultShortcut;
    }

    /// <summary>
    /// Ctrl+C, matching the DefaultValue attribute on ShortcutKeys; keep the two in step so the
    /// designer still recognizes the default.
    /// </summary>
    internal const Keys DefaultShortcut = Keys.C | Keys.Control;
    internal const Keys SecondaryDefaultShortcut = Keys.None;

    /// <summary>
    /// Runs after construction and overwrites the constant shortcuts with the configured ones.
    /// </summary>
    protected sealed override void InitializeDomainSpecificPropertiesCore()
    {
      base.InitializeDomainSpecificPropertiesCore();

      ShortcutKeys = ShortcutKeysManager.Primary.TextBoxCopy;
      SecondaryShortcutKeys = ShortcutKeysManager.Secondary.TextBoxCopy;
    }

    [Description("Tastenkürzel zum Ausführen des Commands")]
    [DefaultValue(Keys.C | Keys.Control)]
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

    protected override void OnExecute(ExecuteEventArgs e)
    {
      base.OnExecute(e);

      // Copies the current selection of the text box to the clipboard.
      EffectiveTarget.Copy();
    }

    /// <summary>
    /// &amp;&amp; short-circuits, so SelectionLength is read only when the base check passes.
    /// Example: "abc" with only a caret and no selection gives SelectionLength 0, so copy is
    /// disabled.
    /// </summary>
    protected internal sealed override bool IsTargetReady
    {
      get
      {
        return base.IsTargetReady && EffectiveTarget.SelectionLength > 0;
      }
    }

    /// <summary>
    /// A constant false; each text box command in this file returns the same, so none of them asks
    /// the base to post pending edits before running.
    /// </summary>
    internal sealed override bool MustPostPendingEdits
    {
      get
      {
        return false;
      }
    }
  }

  [ToolboxItem(false)]
  public sealed class TextBoxCutCommand : ActiveControlCommandBase<TextBoxBase>
  {
    public TextBoxCutCommand()
    {
      Text = CommandResources.EditCut;
      Tooltip = CommandResources.EditCutTooltip;
      DefaultImage = FormImages.ImageEditCut;
      DefaultLargeImage = FormImages.ImageEditCut32;
      ShortcutKeys = DefaultShortcut;
      SecondaryShortcutKeys = SecondaryDefaultShortcut;
    }

    /// <summary>
    /// Ctrl+X, matching the DefaultValue attribute on ShortcutKeys.
    /// </summary>
    internal const Keys DefaultShortcut = Keys.X | Keys.Control;
    internal const Keys SecondaryDefaultShortcut = Keys.None;

    protected sealed override void InitializeDomainSpecificPropertiesCore()
    {
      base.InitializeDomainSpecificPropertiesCore();

      ShortcutKeys = ShortcutKeysManager.Primary.TextBoxCut;
      SecondaryShortcutKeys = ShortcutKeysManager.Secondary.TextBoxCut;
    }

    [Description("Tastenkürzel zum Ausführen des Commands")]
    [DefaultValue(Keys.X | Keys.Control)]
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

    protected override void OnExecute(ExecuteEventArgs e)
    {
      base.OnExecute(e);

      // Moves the selected text to the clipboard and removes it from the text box.
      EffectiveTarget.Cut();
    }

    /// <summary>
    /// The same rule as copy: with an empty selection the command is disabled.
    /// </summary>
    protected internal sealed override bool IsTargetReady
    {
      get
      {
        return base.IsTargetReady && EffectiveTarget.SelectionLength > 0;
      }
    }

    /// <summary>
    /// False, as for the other text box commands.
    /// </summary>
    internal sealed override bool MustPostPendingEdits
    {
      get
      {
        return false;
      }
    }
  }

  [ToolboxItem(false)]
  public sealed class TextBoxPasteCommand : ActiveControlCommandBase<TextBoxBase>
  {
    public TextBoxPasteCommand()
    {
      Text = CommandResources.EditPaste;
      Tooltip = CommandResources.EditPasteTooltip;
      DefaultImage = FormImages.ImageEditPaste;
      DefaultLargeImage = FormImages.ImageEditPaste32;
      ShortcutKeys = DefaultShortcut;
      SecondaryShortcutKeys = SecondaryDefaultShortcut;
    }

    /// <summary>
    /// Ctrl+V, matching the DefaultValue attribute on ShortcutKeys.
    /// </summary>
    internal const Keys DefaultShortcut = Keys.V | Keys.Control;
    internal const Keys SecondaryDefaultShortcut = Keys.None;

    protected sealed override void InitializeDomainSpecificPropertiesCore()
    {
      base.InitializeDomainSpecificPropertiesCore();

      ShortcutKeys = ShortcutKeysManager.Primary.TextBoxPaste;
      SecondaryShortcutKeys = ShortcutKeysManager.Secondary.TextBoxPaste;
    }

    [Description("Tastenkürzel zum Ausführen des Commands")]
    [DefaultValue(Keys.V | Keys.Control)]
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

    protected override void OnExecute(ExecuteEventArgs e)
    {
      base.OnExecute(e);

      // Inserts the clipboard text at the caret, replacing any current selection.
      EffectiveTarget.Paste();
    }

    /// <summary>
    /// Readiness depends on the clipboard, not on the selection; paste stays disabled while
    /// ClipboardHelper reports no text, even with an active text box.
    /// </summary>
    protected internal sealed override bool IsTargetReady
    {
      get
      {
        return
          base.IsTargetReady
          && ClipboardHelper.ContainsText;
      }
    }

    /// <summary>
    /// False, as for the other text box commands.
    /// </summary>
    internal sealed override bool MustPostPendingEdits
    {
      get
      {
        return false;
      }
    }
  }


  [ToolboxItem(false)]
  public sealed class TextBoxSelectAllCommand : ActiveControlCommandBase<TextBoxBase>
  {
    /// <summary>
    /// No images are set here, unlike the other commands in this file, so DefaultImage and
    /// DefaultLargeImage keep whatever the base provides.
    /// </summary>
    public TextBoxSelectAllCommand()
    {
      Text = CommandResources.EditSelectAll;
      Tooltip = CommandResources.EditSelectAllTooltip;
      ShortcutKeys = DefaultShortcut;
      SecondaryShortcutKeys = SecondaryDefaultShortcut;
    }

    /// <summary>
    /// Ctrl+A, matching the DefaultValue attribute on ShortcutKeys.
    /// </summary>
    internal const Keys DefaultShortcut = Keys.A | Keys.Control;
    internal const Keys SecondaryDefaultShortcut = Keys.None;

    protected sealed override void InitializeDomainSpecificPropertiesCore()
    {
      base.InitializeDomainSpecificPropertiesCore();

      ShortcutKeys = ShortcutKeysManager.Primary.TextBoxSelectAll;
      SecondaryShortcutKeys = ShortcutKeysManager.Secondary.TextBoxSelectAll;
    }

    [Description("Tastenkürzel zum Ausführen des Commands")]
    [DefaultValue(Keys.A | Keys.Control)]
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
    /// There is no IsTargetReady override, so select all is enabled whenever the base readiness
    /// holds, including on an empty text box.
    /// </summary>
    protected override void OnExecute(ExecuteEventArgs e)
    {
      base.OnExecute(e);

      EffectiveTarget.SelectAll();
    }

    /// <summary>
    /// False, as for the other text box commands.
    /// </summary>
    internal sealed override bool MustPostPendingEdits
    {
      get
      {
        return false;
      }
    }
  }


  [ToolboxItem(false)]
  public sealed class TextBoxUndoCommand : ActiveControlCommandBase<TextBoxBase>
  {
    public TextBoxUndoCommand()
    {
      Text = CommandResources.EditUndo;
      Tooltip = CommandResources.EditUndoTooltip;
      DefaultImage = FormImages.ImageEditUndo;
      DefaultLargeImage = FormImages.ImageEditUndo32;
      ShortcutKeys = DefaultShortcut;
      SecondaryShortcutKeys = SecondaryDefaultShortcut;
    }

    /// <summary>
    /// Ctrl+Z, matching the DefaultValue attribute on ShortcutKeys.
    /// </summary>
    internal const Keys DefaultShortcut = Keys.Z | Keys.Control;
    internal const Keys SecondaryDefaultShortcut = Keys.None;

    protected sealed override void InitializeDomainSpecificPropertiesCore()
    {
      base.InitializeDomainSpecificPropertiesCore();

      ShortcutKeys = ShortcutKeysManager.Primary.TextBoxUndo;
      SecondaryShortcutKeys = ShortcutKeysManager.Secondary.TextBoxUndo;
    }

    [Description("Tastenkürzel zum Ausführen des Commands")]
    [DefaultValue(Keys.Z | Keys.Control)]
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

    protected override void OnExecute(ExecuteEventArgs e)
    {
      base.OnExecute(e);

      // Reverts the text box's last undoable edit.
      EffectiveTarget.Undo();
    }

    /// <summary>
    /// The text box's own CanUndo decides readiness, so the command is disabled until the control
    /// records an edit that can be undone.
    /// </summary>
    protected internal sealed override bool IsTargetReady
    {
      get
      {
        return base.IsTargetReady && EffectiveTarget.CanUndo;
      }
    }

    /// <summary>
    /// False, as for the other text box commands.
    /// </summary>
    internal sealed override bool MustPostPendingEdits
    {
      get
      {
        return false;
      }
    }
  }
}
