using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Design;
using Jaltalia.Windows.Forms.Design;

namespace Jaltalia.Windows.Forms.Commands
{
  /// <summary>
  /// Service-Klasse für die Verwaltung von Jaltalia-Commands.
  /// </summary>
  [Editor(typeof(CommandCollectionEditor), typeof(UITypeEditor))]
  [ListBindable(false)]
  public sealed class CommandCollection : Collection<IJaltaliaCommand>
  {
    /// <summary>
    /// Set once from the constructor, then handed to every CommandBase item added to this list;
    /// other items are stored without being told their owner.
    /// </summary>
    readonly CommandProvider parent;

    public CommandCollection(CommandProvider parent)
    {
      this.parent = parent;
    }

    protected override void InsertItem(int index, IJaltaliaCommand item)
    {
      // The item is inserted before its CommandProvider is set, so Add, Insert and the designer
      // editor all bind the owner the same way.
      base.InsertItem(index, item);

      // Hier bereits den CommandProvider setzen. Obwohl an ein CommandProvider gebunden, kennen wir den ViewModel erst spät zur Laufzeit, zb wenn die Form Publics welche feuert. Damit binden wir früh.
      if (item is CommandBase command) { command.CommandProvider = parent; }
    }
  }
}
