/*
 * Describes a control's bound member name and binding kind, with a settable read-only state and
 * maximum length.
 */
namespace Jaltalia.Gui;

public interface IControlInfo
{
	string MemberName { get; }
	bool IsReadOnly { get; set; }
	int MaxLength { get; set; }
	DataBindingType DataBindingType { get; }
	object Control { get; }
}
