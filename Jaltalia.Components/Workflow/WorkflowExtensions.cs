using System;
using JetBrains.Annotations;

namespace Jaltalia.Workflow
{
	/// <summary>
	/// Provides methods which extend the abilities of the Workflow framework.
	/// </summary>
	public static class WorkflowExtensions
	{
		/// <summary>
		/// Converts the <paramref name="variableName"/> to a string which uses underscored names instead of dotted ones.
		/// </summary>
		/// <param name="variableName">The variable name which needs to replaced.</param>
		/// <returns></returns>
		[NotNull]
		public static string GetVariableName([NotNull] this Enum variableName)
		{
			// The "this" parameter can still be null when called as a static method.
			if (variableName == null)
			{
				throw new ArgumentNullException(nameof(variableName));
			}

			// Example: value Approved of an enum in namespace A.B gives "A_B_Approved"; every dot
			// becomes an underscore.
			return $"{variableName.GetType().Namespace}.{variableName}".Replace('.', '_');
		}
	}
}
