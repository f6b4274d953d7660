/*
 * Marks a property; it carries no data and can be applied only to properties.
 */
using System;

namespace Jaltalia.Office.Excel
{
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ExportAsFormulaAttribute : Attribute
	{
	}
}
