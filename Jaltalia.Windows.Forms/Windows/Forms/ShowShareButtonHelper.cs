/*
 * Adds a share button to a form's status bar, choosing the bottom-docked bar with the largest
 * FloatLocation.Y. Execute returns quietly if there is no such bar, no main view model, no command
 * provider, or a root entity type that cannot get a URL. Otherwise it creates the button, binds a
 * ShareEntityCommand to the view model's root binding source and registers it with the provider.
 */
using System;
using System.Linq;
using Jaltalia.Diagnostics;
using Jaltalia.Gui;
using Jaltalia.Reflection;
using Jaltalia.Windows.Forms.EntitySupport;
using DevExpress.XtraBars;
using Jaltalia.Windows.Forms.Commands;

namespace Jaltalia.Windows.Forms
{
	public static class ShowShareButtonHelper
	{
		public static void Execute(IJaltaliaForm form)
		{
			Bar? statusBar = GetStatusBar(form);
			if (statusBar == null)
				return;

			if (!(form.GetPropertyValueOrDefault<object>("MainViewModel") is IViewModel mainViewModel))
				return;

			CommandProvider? commandProvider = mainViewModel.GetFieldValuesOfType<CommandProvider>().FirstOrDefault();
			if (commandProvider == null)
				return;

			var entityType = mainViewModel.RootBindingSource?.BusinessEntityType;
			if (entityType == null || !CanGetUrlFor(entityType))
				return;

			// BeginInit and EndInit bracket the item and link changes so the bar manager applies
			// them together.
			statusBar.Manager.BeginInit();
			var shareButton = new BarButtonItem(statusBar.Manager, null);

			shareButton.Alignment = BarItemLinkAlignment.Right;
			shareButton.Border = DevExpress.XtraEditors.Controls.BorderStyles.Default;

			statusBar.LinksPersistInfo.Add(new LinkPersistInfo(shareButton, true));

			var shareEntityCommand = new ShareEntityCommand
									 {
										 BindingSource = mainViewModel.RootBindingSource
									 };
			commandProvider.Commands.Add(shareEntityCommand);
			((IJaltaliaCommand)shareEntityCommand).AddTarget(shareButton);

			statusBar.Manager.EndInit();
		}

		public static Bar? GetStatusBar(IJaltaliaForm form)
		{
			var bars = from bar in form.GetFieldValuesOfType<Bar>()
					   where (bar.DockStyle == BarDockStyle.Bottom) &&
							 (bar.Manager != null)
					   orderby bar.FloatLocation.Y descending  // order first to last below
					   select bar;

			return bars.FirstOrDefault();
		}

		private static bool CanGetUrlFor(Type? entityType)
		{
			try
			{
				var request = new CanGetUrlRequest
				{
					EntityType = entityType
				};
				return request.ExecuteSync();
			}
			catch (Exception exp) when (!exp.IsFatal())
			{
				// Any non-fatal failure of the request is logged and counts as no URL support, so
				// no button is added.
				new JaltaliaLog(typeof(ShareEntityCommand)).Error(nameof(ShareEntityCommand), exp);
				return false;
			}
		}
	}
}
