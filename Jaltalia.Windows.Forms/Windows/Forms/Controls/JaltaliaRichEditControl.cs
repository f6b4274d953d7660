using System.ComponentModel;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Controls
{
   /// <summary>
   /// The rich text editor of the Jaltalia forms; coded UI tests set its text and then type into it.
   /// </summary>
   [ToolboxItem(true)]
   public class JaltaliaRichEditControl : RichTextBox
   {
   }
}
