using System;

using Jaltalia.Messaging.Internal;

namespace Jaltalia.Messaging
{
	/// <summary>
	/// Nur während der Entwicklung verwenden! Dient nur der Vereinfachung beim lokalen Debuggen,
	/// wenn sowohl Client als auch Web-Site von Visual Studio-Entwicklungsserver ausgeführt werden.
	/// Führt dazu, dass der Service auf dem lokalen Rechner ausgeführt wird, statt unter einer URL des Visual Studio-Servers aufzurufen.
	/// WICHTIG: Bitte nicht einchecken, beeinträchtigt ansonsten Produktivbetrieb!
	/// </summary>
	/// <seealso cref="IgnoreDebugLocalAttribute"/>
	[System.CLSCompliant(false)]
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	[System.Obsolete("Nur für lokales Debugging, bitte nicht einchecken!")]
	public sealed class DebugLocalAttribute : DebugLocalAttributeBase
	{
		/// <summary>
		/// Passing true makes the service run on the local machine; IgnoreDebugLocalAttribute
		/// passes false to suppress this.
		/// </summary>
		public DebugLocalAttribute() : base(true)
		{
		}
	}
}
