using System;
using Jaltalia.Internal;
using Jaltalia.PersistenceFramework;

namespace Jaltalia.Windows.Forms.Commands;

/// <summary>
/// Event-Parameter für die Events <see cref="CommandBase.CommandExecuting"/>
/// und <see cref="CommandBase.CommandExecuted"/> des <see cref="ICommand"/>-Interface
/// </summary>
public class ExecuteEventArgs : EventArgs
{
	#region Public Properties

	/// <summary>
	/// legt den Parameter zum Ausführen fest
	/// </summary>
	public object Parameter { get; set; }

	/// <summary>
	/// liefert das Zielobjekt (optional)
	/// </summary>
	public IGuiEditable GuiEditable { get; internal set; }

	/// <summary>
	/// liefert das Zielobjekt falls es eine <see cref="IBusinessEntity"/> ist
	/// </summary>
	public IBusinessEntity BusinessEntity => GuiEditable as IBusinessEntity;

	#endregion

	#region Constructors

	/// <summary>
	/// Internal, so only the command pipeline creates these arguments.
	/// </summary>
	internal ExecuteEventArgs()
	{
		// Hide from client
	}

	#endregion
}
