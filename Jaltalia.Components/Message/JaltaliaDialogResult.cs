using System.Runtime.InteropServices;

namespace Jaltalia.Message;

/// <summary>
/// Lists the return values that can be returned by Jaltalia dialog boxes.
/// </summary>
[ComVisible( true )]
public enum JaltaliaDialogResult
{
	/// <summary>
	/// An Ok button was not selected.
	/// </summary>
	None = 0,

	/// <summary>
	/// The Ok button was selected.
	/// </summary>
	Ok = 1,

	/// <summary>
	/// The Cancel button was selected.
	/// </summary>
	Cancel = 2,

	/// <summary>
	/// The Abort button was selected.
	/// </summary>
	Abort = 3,

	/// <summary>
	/// The Retry button was selected.
	/// </summary>
	Retry = 4,

	/// <summary>
	/// The Ignore button was selected.
	/// </summary>
	Ignore = 5,

	/// <summary>
	/// The Yes button was selected.
	/// </summary>
	Yes = 6,

	/// <summary>
	/// The No button was selected.
	/// </summary>
	No = 7,
}
