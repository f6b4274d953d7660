using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

namespace Jaltalia.Runtime.InteropServices.Internal
{
    /// <summary>
    /// Hilfsklasse zum Freigeben von COM-Objekten.
    /// </summary>
    public sealed class ComWrapper<TInterface> : IDisposable where TInterface : class
    {
        /// <summary>
        /// Becomes null after Dispose; Instance and AllowSetForegroundWindow then pass null on.
        /// </summary>
        private TInterface? instance;

        /// <summary>
        /// Anzeigename des Objekts.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// COM-Schnittstelle.
        /// </summary>       
        public TInterface Instance
        {
            get
            {
                return this.instance!;
            }
        }

        /// <summary>
        /// Erzeugt einen neue Instanz der <see cref="ComWrapper{TInterface}" />
        /// Klasse.
        /// </summary>
        /// <param name="instance">COM-Schnittstelle.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="instance"/> ist <see langword="null"/>.</para>
        /// </exception>
        public ComWrapper(TInterface instance, string? displayName = null)
        {
            this.instance = instance ?? throw new ArgumentNullException(nameof(instance));
            // Falls back to the object's ToString and then to an empty string, so DisplayName is
            // never null.
            this.DisplayName = displayName ?? instance.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Gibt das COM-Objekt frei.
        /// </summary>
        public void Dispose()
        {
            // The exchange makes sure only one caller gets the reference, so concurrent or
            // repeated Dispose calls release it once.
            var instance = Interlocked.Exchange(ref this.instance, null);
            if (instance != null)
            {
                Marshal.ReleaseComObject(instance);
            }
        }

        /// <summary>
        /// Gibt dem Prozess des COM-Objekts das Recht, Fenster in den Vordergrund
        /// zu bringen bzw. Meldungen im Vordergrund anzuzeigen.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Jaltalia.Runtime.InteropServices.Internal.NativeMethods.CoAllowSetForegroundWindow(System.Object,System.IntPtr)")]
        public void AllowSetForegroundWindow()
        {
            // The return code is ignored, so a failure here does not surface to the caller.
            NativeMethods.CoAllowSetForegroundWindow(this.instance!, IntPtr.Zero);
        }
    }
}
