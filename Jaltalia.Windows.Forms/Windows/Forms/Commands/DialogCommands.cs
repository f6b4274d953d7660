/*
 * Commands that show a Windows Forms common dialog modally and report the outcome through Accept
 * and Cancel events. DialogCommandBase<T> creates its dialog lazily on the first read of Dialog
 * and reuses that one instance on every execution. Settings made in the designer and results such
 * as a chosen path therefore persist between runs. The subclasses only set text, images and
 * shortcuts. Their constructor defaults are replaced by ShortcutKeysManager values during
 * domain-specific initialization.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;
using Jaltalia.Windows.Forms.Commands.Shortcuts;
using System.ComponentModel;
using System.Threading;

namespace Jaltalia.Windows.Forms.Commands
{
  /// <summary>
  /// The new() constraint lets LazyInitializer create the dialog through its parameterless
  /// constructor.
  /// </summary>
  public abstract class DialogCommandBase<T> : ExplicitPermissionCommandBase
    where T : CommonDialog, new()
  {
    /// <summary>
    /// Null until Dialog is first read.
    /// </summary>
    private T dialog;
    /// <summary>
    /// Content serialization makes the designer write the dialog's own properties, since this
    /// property has no setter.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public T Dialog
    {
      get
      {
        // On the first call this creates and stores a new T; later calls return the stored
        // instance.
        return LazyInitializer.EnsureInitialized(ref dialog);
      }
    }

    /// <summary>
    /// Raised after the dialog closes with OK; handlers read the result from Dialog, for example
    /// the selected file or folder.
    /// </summary>
    public event EventHandler<EventArgs> Accept;
    public event EventHandler<EventArgs> Cancel;

    private void OnAccept()
    {
      if (Accept != null) { Accept(this, EventArgs.Empty); }
    }

    private void OnCancel()
    {
      if (Cancel != null) { Cancel(this, EventArgs.Empty); }
    }

    protected override void OnExecute(ExecuteEventArgs e)
    {
      base.OnExecute(e);

      // ShowDialog blocks until the user closes the dialog.
      if (Dialog.ShowDialog() == DialogResult.OK)
      {
        OnAccept();
      }
      else
      {
        // Every result other than OK, not only Cancel, ends up here.
        OnCancel();
      }
    }
  }

  [ToolboxItem(false)]
  public sealed class OpenFileDialogCommand : DialogCommandBase<OpenFileDialog>
  {
    public OpenFileDialogCommand() : base()
    {
      Text = CommandResources.FileOpen;
      DefaultImage = FormImages.ImageFileOpen;
      DefaultLargeImage = FormImages.ImageFileOpen32;
      ShortcutKeys = DefaultShortcut;
      SecondaryShortcutKeys = SecondaryDefaultShortcut;
    }

    internal const Keys DefaultShortcut = Keys.O | Keys.Control;
    internal const Keys SecondaryDefaultShortcut = Keys.None;

    protected sealed override void InitializeDomainSpecificPropertiesCore()
    {
      base.InitializeDomainSpecificPropertiesCore();

      ShortcutKeys = ShortcutKeysManager.Primary.OpenFileDialog;
      SecondaryShortcutKeys = ShortcutKeysManager.Secondary.OpenFileDialog;
    }

    [Description("Tastenkürzel zum Ausführen des Commands")]
    [DefaultValue(Keys.O | Keys.Control)]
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
  }

  [ToolboxItem(false)]
  public sealed class OpenFolderDialogCommand : DialogCommandBase<FolderBrowserDialog>
  {
    /// <summary>
    /// No shortcut is assigned here; InitializeDomainSpecificPropertiesCore below supplies them.
    /// </summary>
    public OpenFolderDialogCommand() : base()
    {
      Text = CommandResources.FileOpen;
      DefaultImage = FormImages.ImageFileOpen;
      DefaultLargeImage = FormImages.ImageFileOpen32;
    }

    internal const Keys DefaultShortcut = Keys.None;
    internal const Keys SecondaryDefaultShortcut = Keys.None;

    protected sealed override void InitializeDomainSpecificPropertiesCore()
    {
      base.InitializeDomainSpecificPropertiesCore();

      // Reads the same ShortcutKeysManager entries as OpenFileDialogCommand, so both commands
      // receive the same configured keys.
      ShortcutKeys = ShortcutKeysManager.Primary.OpenFileDialog;
      SecondaryShortcutKeys = ShortcutKeysManager.Secondary.OpenFileDialog;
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
  }

  [ToolboxItem(false)]
  public sealed class PrintDialogCommand : DialogCommandBase<PrintDialog>
  {
    public PrintDialogCommand() : base()
    {
      Text = CommandResources.FilePrintSetup;
      DefaultImage = FormImages.ImagePrinterPreferences;
      DefaultLargeImage = FormImages.ImagePrinterPreferences32;
      ShortcutKeys = DefaultShortcut;
      SecondaryShortcutKeys = SecondaryDefaultShortcut;
    }

    internal const Keys DefaultShortcut = Keys.None;
    internal const Keys SecondaryDefaultShortcut = Keys.None;

    protected sealed override void InitializeDomainSpecificPropertiesCore()
    {
      base.InitializeDomainSpecificPropertiesCore();

      ShortcutKeys = ShortcutKeysManager.Primary.PrintDialog;
      SecondaryShortcutKeys = ShortcutKeysManager.Secondary.PrintDialog;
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
  }
}
