/*
 * Fills the public properties of a derived class from the process command line as the object is
 * built. Each property's ParameterAttribute name is used: bool properties act as switches, and all
 * other types take the text after "/name=", converted by StringConvert.
 */
using System;
using System.Linq;
using System.Reflection;
using Jaltalia.Serialization;

namespace Jaltalia.Configuration.CommandLine
{
	public abstract class CommandLineArgumentsBase
	{
		protected CommandLineArgumentsBase()
		{
			// Parsing runs in the base constructor, so a derived constructor body runs afterwards
			// and can overwrite parsed values.
			Parse();
		}

		private void Parse()
		{
			foreach (var property in GetType().GetProperties())
			{
				var attribute = property.GetCustomAttribute<ParameterAttribute>();
				if (attribute == null)
					continue;

				if (property.PropertyType == typeof(bool))
					property.SetValue(this, IsOptionSet(attribute.Name));
				else
					property.SetValue(this, StringConvert.ToValue(property.PropertyType, GetValue(attribute.Name)));
			}
		}

		private string GetValue(string name)
		{
			var nameWithAssignment = "/" + name + "=";
			// The prefix match ignores case and the first match wins, so "/port=8080" yields
			// "8080" for the name Port; an absent argument yields null.
			string arg = args.FirstOrDefault(a => a.StartsWith(nameWithAssignment, StringComparison.OrdinalIgnoreCase));
			return arg != null ? arg.Substring(nameWithAssignment.Length) : null;
		}

		private bool IsOptionSet(string name)
		{
			return args.Any(a => a.Equals("/" + name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Skip(1) drops the first element, which is the program's own path.
		/// </summary>
		private readonly System.Collections.Generic.IEnumerable<string> args = Environment.GetCommandLineArgs().Skip(1).ToList();
	}
}
