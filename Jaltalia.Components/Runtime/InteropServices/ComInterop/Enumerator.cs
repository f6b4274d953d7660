/*
 * Adapts a .NET IEnumerator to COM's IEnumVARIANT so that late-bound clients can enumerate a
 * collection. Each element is converted with DispatchTypeConverter before it crosses to COM, and
 * Next hands out at most one element per call.
 */
namespace Jaltalia.Runtime.InteropServices.ComInterop
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [ComVisible(true)]
    [SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
    internal sealed class Enumerator : IEnumVARIANT
    {
        /// <summary>
        /// These are HRESULT success codes; S_FALSE means fewer elements were skipped or fetched
        /// than were asked for.
        /// </summary>
        private const int S_OK = 0;
        private const int S_FALSE = 1;

        private readonly IEnumerator enumerator;

        public Enumerator(IEnumerator enumerator)
        {
            this.enumerator = enumerator;
        }

        public IEnumVARIANT Clone() => throw new NotSupportedException();

        public int Reset()
        {
            this.enumerator.Reset();
            return S_OK;
        }

        /// <summary>
        /// Skip(3) with two elements left calls MoveNext three times, the third call fails, and
        /// S_FALSE is returned; a count of zero or less returns S_OK at once.
        /// </summary>
        public int Skip(int celt)
        {
            while (celt > 0)
            {
                if (!this.enumerator.MoveNext())
                {
                    return S_FALSE;
                }

                celt--;
            }

            return S_OK;
        }

        public int Next(int celt, object?[] rgVar, nint pceltFetched)
        {
            if (rgVar is null)
            {
                throw new ArgumentNullException(nameof(rgVar));
            }

            // Only single-element requests are served; any other count falls through and reports
            // zero fetched with S_FALSE.
            if (celt == 1)
            {
                if (this.enumerator.MoveNext())
                {
                    rgVar[0] = DispatchTypeConverter.ConvertForIDispatch(this.enumerator.Current);

                    // pceltFetched is a pointer the caller may pass as null, so it is written only
                    // when it is non-zero.
                    if (pceltFetched != 0)
                    {
                        Marshal.WriteInt32(pceltFetched, 1);
                    }

                    return S_OK;
                }
            }

            if (pceltFetched != 0)
            {
                Marshal.WriteInt32(pceltFetched, 0);
            }

            return S_FALSE;
        }
    }
}
