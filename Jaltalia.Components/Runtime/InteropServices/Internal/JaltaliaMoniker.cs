using Jaltalia.Security;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace Jaltalia.Runtime.InteropServices.Internal
{
    /// <summary>
    /// Repräsentiert die Informationen, die eine Moniker-Klasse zum Binden an ein COM-Objekt benötigt.
    /// </summary>
    public sealed partial class JaltaliaMoniker : IDisposable
    {
        private const string DisplayPrefix = "Jaltalia:";

        /// <summary>
        /// Anzuhängendes Suffix für den Anzeigenamen des COM-Objekts.
        /// </summary>
        public static string? DisplaySuffix { get; set; }

        /// <summary>
        /// Anzeigename des COM-Objekts.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Erweiterten Anzeigename des COM-Objekts.
        /// </summary>
        /// <remarks>
        /// Setzt sich zusammen aus dem ursprünglichen Namen des COM-Objekts mit Ergänzung um den Namen und die
        /// Process-Id des Prozesses, in dem es ausgeführt wird.
        /// </remarks>
        public string FullDisplayName
        {
            get
            {
                return GetFullDisplayName(this.DisplayName, true);
            }
        }

        /// <summary>
        /// Zero means not registered; the registration cookie is cleared on revoke.
        /// </summary>
        private int registerIdentifier;

        private readonly IMoniker moniker;

        /// <summary>
        /// Hebt die Registrierung des COM-Objekts in der <i>Running Object Table</i> auf.
        /// </summary>
        private void UnregisterObject()
        {
            // The atomic swap to zero makes revocation happen once even when Dispose runs
            // repeatedly or concurrently.
            int identifier = Interlocked.Exchange(ref this.registerIdentifier, 0);
            if (identifier != 0)
            {
                RunningObjectTable.Revoke(identifier);
            }
        }

        /// <summary>
        /// Hebt die Registrierung des COM-Objekts in der <i>Running Object Table</i> auf.
        /// </summary>
        public void Dispose()
        {
            this.UnregisterObject();
            GC.SuppressFinalize(this);
        }
    }
}
