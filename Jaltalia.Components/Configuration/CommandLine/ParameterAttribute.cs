using System;
using System.Runtime.CompilerServices;

namespace Jaltalia.Configuration.CommandLine
{
	/// <summary>
	/// This attribute can used on public properties to indicate a command-line argument.
	///
	/// Supported types are booleans, which are set if the switch is present, and the types
	/// supported by StringConvert.
	///
	/// Command-line arguments are prefixed by a slash '/', followed by the name, followed by
	/// the equal sign '=' and the value. Spaces are only allowed if the argument value is
	/// hosted in quotes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ParameterAttribute : Attribute
	{
		/// <summary>
		/// This attribute is used to define an argument name.
		/// </summary>
		public ParameterAttribute([CallerMemberName] string name = null)
		{
			// With no name given, the property name is used; an empty or whitespace name is
			// rejected.
			Name = JaltaliaAssert.IsNotNullOrWhiteSpace(name, nameof(name));
		}

		/// <summary>
		/// Argument name
		/// </summary>
		public string Name { get; }
	}
}
