/*
 * Shows DevExpress alert windows, but only one at a time. The BeforeFormShow handler sets a flag
 * that makes Show return without doing anything, and the FormClosing handler clears that flag.
 * Each Show also records the title and text in static properties, and closing the alert empties
 * them again.
 */
#region Using Directives

using System.Windows.Forms;
using DevExpress.XtraBars.Alerter;

#endregion

namespace Jaltalia.Windows.Forms
{
	public sealed class AlertHelper
	{
		/// <summary>
		/// Configured for a single alert form with no hot tracking. The alert closes by itself
		/// after the 10000 AutoFormDelay.
		/// </summary>
		private readonly AlertControl alertControl;
		/// <summary>
		/// Per instance. The flag is set while an alert form of this control is showing, so that
		/// Show can ignore further calls.
		/// </summary>
		private bool alertAlreadyShown;

		/// <summary>
		/// Static and shared by every AlertHelper. Any instance's closing alert resets it to null.
		/// </summary>
		internal static string LatestTitle { get; private set; }

		internal static string LatestText { get; private set; }

		public AlertHelper(System.ComponentModel.IContainer container)
		{
			alertControl = new AlertControl(container)
			{
				AllowHotTrack = false,
				AutoFormDelay = 10000,
				FormMaxCount = 1
			};

			alertControl.BeforeFormShow += alertControl_BeforeFormShow;
			alertControl.FormClosing += alertControl_FormClosing;
		}

		void alertControl_BeforeFormShow(object sender, AlertFormEventArgs e)
		{
			alertAlreadyShown = true;
		}

		void alertControl_FormClosing(object sender, AlertFormClosingEventArgs e)
		{
			alertAlreadyShown = false;
			// The pair is cleared on close, so a non-null value means an alert is on screen.
			LatestTitle = null;
			LatestText = null;
		}

		public void Show(ContainerControl containerControl, string title, string text)
		{
			if (alertAlreadyShown)
				return;

			// A container that is not a Form is passed as null.
			alertControl.Show(containerControl as Form, title, text);

			LatestTitle = title;
			LatestText = text;
		}
	}
}
