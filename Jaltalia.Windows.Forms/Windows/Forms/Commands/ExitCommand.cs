/*
 * Ends the application by closing every open form and then calling Application.Exit.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Commands;

/// <summary>
/// <see cref="ICommand"/> zum Beenden des Programms
/// </summary>
[ToolboxItem(false)]
public sealed class ExitCommand : CommandBase
{
	#region Constructors

	/// <summary>
	/// Konstruktor
	/// </summary>
	public ExitCommand()
	{
		Text = CommandResources.FileExit;
		Tooltip = CommandResources.FileExitTooltip;
		DefaultImage = FormImages.ImageFileExit;
		DefaultLargeImage = FormImages.ImageFileExit32;
	}

	#endregion

	#region Protected Overrides

	/// <summary>
	/// See <see cref="CommandBase.OnExecute(ExecuteEventArgs)"/>.
	/// </summary>
	protected override void OnExecute(ExecuteEventArgs e)
	{
		base.OnExecute(e);
		try
		{
			// ToList takes a snapshot first, because closing a form removes it from OpenForms
			// while the loop is iterating.
			foreach (var form in Application.OpenForms.OfType<Form>().ToList())
			{
				form.Close();
			}
		}
		finally
		{
			// The finally block still exits the application if closing a form throws.
			Application.Exit();
		}
	}

	#endregion
}
