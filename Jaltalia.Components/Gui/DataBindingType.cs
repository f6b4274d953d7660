/*
 * Distinguishes the two kinds of binding, Simple and Complex, that IControlInfo reports.
 */
namespace Jaltalia.Gui;

public enum DataBindingType
{
	Simple,
	Complex
}
