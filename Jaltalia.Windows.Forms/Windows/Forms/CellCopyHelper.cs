/*
 * Pops up a one-item context menu at the mouse cursor whose copy entry puts the given display text
 * on the clipboard.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors.Popup;

namespace Jaltalia.Windows.Forms
{
	internal static class CellCopyHelper
	{
		internal static void ShowContextMenu(string displayText)
		{
			var item = new ContextMenuStrip();
			item.Items.Add(FormMessages.CopyValue, FormImages.ImageEditCopy).Click += (sender, e) =>
				ClipboardHelper.SetText(displayText);

			item.Show(Control.MousePosition);
		}
	}
}
