/*
 * Maps the Jaltalia message enums onto the button, icon and result values that a Windows Forms or
 * DevExpress message box uses. Buttons and icons go through switches with a fallback. Default
 * button, icon style and result are plain arithmetic or casts, so their numbers have to line up
 * with the Windows Forms enums.
 */
using System.Drawing;
using System.Windows.Forms;
using Jaltalia.Message;

namespace Jaltalia.Windows.Forms.Runtime.TypeConversion
{
   /// <summary>
   /// Converts the Jaltalia message enums into the values of the message box (their numbers are those of Windows Forms).
   /// </summary>
   internal static class XtraMessageHelper
   {
      internal static DialogResult[] MessageBoxButtonsToDialogResults(JaltaliaMessageButtons buttons)
      {
         // The array lists the buttons in display order, so a default-button index selects from
         // it.
         switch (buttons)
         {
            case JaltaliaMessageButtons.OkCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
            case JaltaliaMessageButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
            case JaltaliaMessageButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
            case JaltaliaMessageButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
            case JaltaliaMessageButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
            // Ok and any value not listed fall back to a single OK button.
            default: return new[] { DialogResult.OK };
         }
      }

      /// <summary>Index of the default button: Button1 = 0, Button2 = 1, Button3 = 2.</summary>
      internal static int MessageBoxDefaultButtonToInt(JaltaliaMessageDefaultButton defaultButton) => (int)defaultButton >> 8;

      internal static Icon MessageBoxIconToIcon(JaltaliaMessageIcon icon)
      {
         switch (icon)
         {
            case JaltaliaMessageIcon.Error: return SystemIcons.Error;
            case JaltaliaMessageIcon.Question: return SystemIcons.Question;
            case JaltaliaMessageIcon.Warning: return SystemIcons.Warning;
            case JaltaliaMessageIcon.Information: return SystemIcons.Information;
            // None and any unknown value give no icon.
            default: return null;
         }
      }

      /// <summary>
      /// Plain cast without a range check: an undefined value passes through as its number, as in
      /// the result conversion below.
      /// </summary>
      internal static MessageBoxIcon ToMessageBoxIcon(JaltaliaMessageIcon icon) => (MessageBoxIcon)icon;

      internal static JaltaliaDialogResult ToJaltaliaDialogResult(DialogResult result) => (JaltaliaDialogResult)result;
   }
}
