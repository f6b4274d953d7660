using System;

namespace Jaltalia.Windows.Forms.Commands;

/// <summary>
/// Event-Parameter für das <see cref="CommandExecuteError"/>-Event des <see cref="ICommand"/>-Interface
/// </summary>
public sealed class ErrorEventArgs : EventArgs
{
	#region Constructors

	/// <summary>
	/// Konstruktor
	/// </summary>
	public ErrorEventArgs(Exception exception)
	{
		// The exception is stored as given; WasHandled starts as false.
		Exception = exception;
	}

	#endregion

	#region Public Properties

	/// <summary>
	/// legt den Fehler als bereits bearbeitet fest
	/// </summary>
	public bool WasHandled { get; set; }

	/// <summary>
	/// liefert die aufgetretene Exception
	/// </summary>
	public Exception Exception { get; }

	#endregion
}
