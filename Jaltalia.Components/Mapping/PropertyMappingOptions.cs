/*
 * Flag set of per-property mapping options whose values are powers of two so they combine; for
 * example, IsColumnRequired | IgnoreCase is 1 + 16 = 17.
 */
using System;

namespace Jaltalia.Mapping;

[Flags]
public enum PropertyMappingOptions
{
	None = 0,
	IsColumnRequired = 1,
	ImportDisplayText = 2,
	ExportAsFormula = 4,
	ForceNotNull = 8,
	IgnoreCase = 16,
	AllowSpecialCharacters = 32,
}
