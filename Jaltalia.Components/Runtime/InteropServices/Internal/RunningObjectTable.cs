/*
 * Wraps the process's view of the system running object table. It enumerates the registered
 * monikers, resolves their display names with a shared bind context and fetches the registered
 * objects by name, and it registers and revokes objects of its own. Each COM pointer is held in a
 * ComWrapper inside a using block, so each table, bind context, enumerator and moniker is released
 * as soon as its step is done. The enumerating methods are lazy iterators, so the table and
 * enumerator they hold stay alive until the caller finishes or disposes the enumeration.
 * Identifiers returned by RegisterObject are kept in a synchronized list, so Revoke acts only on
 * entries registered through it.
 */
namespace Jaltalia.Runtime.InteropServices.Internal
{
    using Jaltalia.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// Stellt die gleichnamige Klasse der Windows-API dar
    /// </summary>
    public static class RunningObjectTable
    {
        private static ComWrapper<IRunningObjectTable> GetRot()
        {
            // The argument is reserved and must be zero.
            return new ComWrapper<IRunningObjectTable>(NativeMethods.GetRunningObjectTable(0));
        }

        internal static ComWrapper<IBindCtx> CreateBindContext()
        {


            return new ComWrapper<IBindCtx>(NativeMethods.CreateBindCtx(0));

        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Die Funktionalität ist durch diese Klasse genügend abgesichert!")]
        private static void OleCheck(int errorCode)
        {
            // Success codes pass silently; a failure HRESULT becomes the matching .NET exception.
            Marshal.ThrowExceptionForHR(errorCode);
        }

        [SuppressMessage("Microsoft.Design", "CA1007:UseGenericsWhereAppropriate", Justification = "Durch COM-Schnittstelle nicht möglich")]
        public static bool TryGetRunningComObject(string displayName, [MaybeNullWhen(false)][NotNullWhen(true)] out object comObject)
        {
            using (var bindInfo = CreateBindContext())
            {
                foreach (var moniker in GetRunningMonikers())
                {
                    using (moniker)
                    {
                        var candidateDisplayName = SafeGetDisplayName(bindInfo, moniker);

                        // The comparison is ordinal and case-sensitive; the first matching moniker
                        // wins and the search stops there.
                        if (displayName == candidateDisplayName)
                        {
                            using (var rot = GetRot())
                            {
                                OleCheck(rot.Instance.GetObject(moniker.Instance, out comObject));
                            }

                            return comObject != null;
                        }
                    }
                }
            }

            comObject = null;
            return false;
        }

        private static string SafeGetDisplayName(ComWrapper<IBindCtx> bindInfo, ComWrapper<IMoniker> moniker)
        {
            try
            {
                moniker.Instance.GetDisplayName(bindInfo.Instance, null, out var displayName);
                return displayName;
            }
            catch (UnauthorizedAccessException)
            {
                // Entries the caller may not inspect yield null, so the name filters skip them
                // instead of aborting the whole enumeration.
                return null;
            }
        }

        private static IEnumerable<ComWrapper<IMoniker>> GetRunningMonikers()
        {
            using var rot = GetRot();

            rot.Instance.EnumRunning(out var candidateMonikerStrings);
            using var candidateMonikerStringsWrapper = new ComWrapper<IEnumMoniker>(candidateMonikerStrings);
            {
                candidateMonikerStringsWrapper.Instance.Reset();
                var candidates = new IMoniker[1];

                // Next returns 0 only while it fetched the requested single moniker; any other
                // code, such as 1 at the end, stops the loop. The one-slot array is reused for
                // each fetch, and each yielded wrapper passes to the caller, which disposes it.
                while (candidateMonikerStringsWrapper.Instance.Next(1, candidates, IntPtr.Zero) == 0)
                {
                    yield return new ComWrapper<IMoniker>(candidates[0]);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = @"Die Methode soll verdeutlichen,
       dass die Erstellung der Liste mit einem gewissen Aufwand verbunden ist!")]
        public static IEnumerable<ComWrapper<object>> GetRunningComObjects()
        {
            using (var bindInfo = CreateBindContext())
            {
                using (var rot = GetRot())
                {
                    foreach (var moniker in GetRunningMonikers())
                    {
                        using (moniker)
                        {
                            var candidateDisplayName = SafeGetDisplayName(bindInfo, moniker);

                            // Only display names containing a colon are treated as running COM
                            // objects; each object found is returned in a new wrapper that the
                            // caller must dispose.
                            if (candidateDisplayName?.Contains(":") == true)
                            {
                                OleCheck(rot.Instance.GetObject(moniker.Instance, out var comObject));
                                yield return new ComWrapper<object>(comObject);
                            }
                        }
                    }
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = @"Die Methode soll verdeutlichen,
       dass die Erstellung der Liste mit einem gewissen Aufwand verbunden ist!")]
        public static IList<string> GetRunningComObjectNames()
        {
            // The names are sorted with the default string comparer and materialized, so the table
            // is released before the list is returned.
            var candidateDisplayNames = GetRunningComObjectNamesCore().OrderBy(item => item);

            return candidateDisplayNames.ToList();
        }

        private static IEnumerable<string> GetRunningComObjectNamesCore()
        {
            using (var bindInfo = CreateBindContext())
            {
                foreach (var moniker in GetRunningMonikers())
                {
                    using (moniker)
                    {
                        var candidateDisplayName = SafeGetDisplayName(bindInfo, moniker);

                        if (candidateDisplayName?.Contains(":") == true)
                        {
                            yield return candidateDisplayName;
                        }
                    }
                }
            }
        }

        internal static void Revoke(int identifier)
        {
            // Remove returns false for identifiers never registered here or already revoked, so a
            // second call does nothing.
            if (rotIdentifierList.Remove(identifier))
            {
                using (var rot = GetRot())
                {
                    rot.Instance.Revoke(identifier);
                }
            }

        }

        internal static int RegisterObject(object item, IMoniker moniker, RotFlags rotFlags)
        {
            using (var rot = GetRot())
            {
                // The flags enum is passed as its integer value; the returned cookie is recorded
                // before it is handed back.
                var identifier = rot.Instance.Register((int)rotFlags, item, moniker);
                rotIdentifierList.Add(identifier);
                return identifier;
            }

        }

        static readonly System.Collections.Generic.SynchronizedCollection<int> rotIdentifierList = new System.Collections.Generic.SynchronizedCollection<int>();
    }


}
