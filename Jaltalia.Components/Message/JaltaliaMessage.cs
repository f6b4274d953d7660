using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Message;

/// <summary>
/// Specifies the buttons that are displayed on a message box.
/// </summary>
[SuppressMessage( "Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames" )]
public enum JaltaliaMessageButtons
{
	/// <summary>
	/// The message box displays an Ok button.
	/// </summary>
	Ok=0,

	/// <summary>
	/// The message box displays Ok and Cancel buttons.
	/// </summary>
	OkCancel=1,

	/// <summary>
	/// The message box displays Abort, Retry, and Ignore buttons.
	/// </summary>
	AbortRetryIgnore=2,

	/// <summary>
	/// The message box displays Yes, No, and Cancel buttons.
	/// </summary>
	YesNoCancel=3,

	/// <summary>
	/// The message box displays Yes and No buttons.
	/// </summary>
	YesNo=4,

	/// <summary>
	/// The message box displays Retry and Cancel buttons.
	/// </summary>
	RetryCancel=5
}

/// <summary>
/// Specifies the default button for a message box.
/// </summary>
[SuppressMessage( "Microsoft.Design", "CA1027:MarkEnumsWithFlags" )]
public enum JaltaliaMessageDefaultButton
{
	/// <summary>
	/// The first button on the message box is the default button.
	/// </summary>
	Button1 = 0,

	/// <summary>
	/// The second button on the message box is the default button.
	/// </summary>
	Button2 = 0x100,

	/// <summary>
	/// The third button on the message box is the default button.
	/// </summary>
	Button3 = 0x200
}

/// <summary>
/// Specifies the icons that are displayed on a message box.
/// </summary>
[SuppressMessage( "Microsoft.Design", "CA1027:MarkEnumsWithFlags" )]
public enum JaltaliaMessageIcon
{
	/// <summary>
	/// No icon is displayed.
	/// </summary>
	None = 0,

	/// <summary>
	/// The message box contains a symbol consisting of a white X in a circle
	/// with a red background.
	/// </summary>
	Error = 0x10,
	
	/// <summary>
	/// The message box contains a symbol consisting of a question mark
	/// in a circle.
	/// </summary>
	Question = 0x20,

	/// <summary>
	/// The message box contains a symbol consisting of an exclamation point
	/// in a triangle with a yellow background.
	/// </summary>
	Warning = 0x30,

	/// <summary>
	/// The message box contains a symbol consisting of a lowercase letter i
	/// in a circle.
	/// </summary>
	Information = 0x40
}
