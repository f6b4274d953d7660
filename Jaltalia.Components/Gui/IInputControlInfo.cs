namespace Jaltalia.Gui;

/// <summary>
/// Provides description of an input control (a control of any type that is being used to display editable data a user's input).
/// </summary>
public interface IInputControlInfo
{
	/// <summary>
	/// Gets the name of the field that is referenced by this control.
	/// </summary>
	string FieldName { get; }

	/// <summary>
	/// Gets a value indicating if this control is configured such that a user may edit its contents.
	/// </summary>
	bool IsEditable { get; }

	/// <summary>
	/// Gets a value indicating if this control is configured as required (a user cannot submit a form that contains this control until they have entered a valid value).
	/// </summary>
	bool IsRequired { get; }

	/// <summary>
	/// Gets a number representing the position of this control in its tab sequence.
	/// </summary>
	long TabOrder { get; }
}
