using System;

using Jaltalia.Messaging.Internal;

namespace Jaltalia.Messaging
{
	/// <summary>
	/// Nur während der Entwicklung verwenden! Unterdrücken der lokalen Bewertung von <see cref="DebugLocalAttribute"/>.
	/// Führt dazu, dass die Bewertung der Bereitstellungsadresse der von auf dem Entwicklungsserver ausgeführten Web-Site für
	/// diese Dienst-Anforderung ignoriert wird, auch wenn an anderer Stelle noch oder schon wieder ein <see cref="DebugLocalAttribute"/> gesetzt ist.
	/// WICHTIG: Bitte nicht einchecken, beeinträchtigt ansonsten Produktivbetrieb!
	/// </summary>
	/// <seealso cref="DebugLocalAttribute"/>
	[System.CLSCompliant(false)]
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class IgnoreDebugLocalAttribute : DebugLocalAttributeBase
	{
		/// <summary>
		/// Passing false suppresses local execution even where a DebugLocalAttribute is set.
		/// </summary>
		public IgnoreDebugLocalAttribute() : base(false)
		{
		}
	}
}
