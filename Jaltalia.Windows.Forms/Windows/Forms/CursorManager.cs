/*
 * Swaps in the wait cursor, globally and on a Control container if one is passed, and later
 * restores both. The saved cursors sit in instance fields, so SetWaitCursor must run before
 * SetOriginalCursor.
 */
using System.Windows.Forms;
using Jaltalia.Gui;

namespace Jaltalia.Windows.Forms
{
	/// <summary>
	/// Implements the <see cref="ICursorManager"/> interface using .NET's <see cref="Cursor"/> class.
	/// </summary>
	public sealed class CursorManager : ICursorManager
	{
		private Cursor originalCursor;
		private Cursor originalContainerCursor;
		public void SetWaitCursor(object container)
		{
			originalCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			if (container is Control containerControl)
			{
				originalContainerCursor = containerControl.Cursor;
				containerControl.Cursor = Cursors.WaitCursor;
			}

			// Assigning the position to itself nudges the cursor to redraw at once.
			Cursor.Position = Cursor.Position;
		}

		public void SetOriginalCursor(object container)
		{
			Cursor.Current = originalCursor;
			if (container is Control containerControl)
				containerControl.Cursor = originalContainerCursor;

			Cursor.Position = Cursor.Position;
		}
	}
}
