using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Jaltalia.Internal
{
    // ReSharper disable once InconsistentNaming
    public static class GuidGenerator
    {
        private const int RPC_S_OK = 0;

        /// <summary>
        ///     Erzeugt eine abfragegeeignete Guid (mit chronologischem Anteil), ohne die Eindeutigkeit zu beeinträchtigen.
        /// </summary>
        public static Guid SequentialGuid()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // UuidCreateSequential exists only on Windows. Any status other than RPC_S_OK
                // falls back to a random Guid, which loses the chronological ordering.
                if (NativeMethods.UuidCreateSequential(out var guidResult) != RPC_S_OK)
                {
                    return Guid.NewGuid();
                }

                return guidResult;
            }

            return Guid.NewGuid();
        }

        /// <summary>
        ///     Erzeugt das Ergebnis von <see cref="SequentialGuid" /> als String ohne Bindestriche.
        /// </summary>
        public static string SequentialGuidString() =>
            SequentialGuid().ToString("N", CultureInfo.InvariantCulture);
    }
}
