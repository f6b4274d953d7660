namespace Jaltalia.Mocks.Printing;

/// <summary>
/// Exposes the results of a print operation.
/// </summary>
public enum PrintResult
{
	/// <summary>
	/// No print job was executed
	/// </summary>
	None,

	/// <summary>
	/// The document has been printed
	/// </summary>
	WasPrinted,

	/// <summary>
	/// The document has been printed in a preview mode
	/// </summary>
	WasPreviewed
}
