/*
 * Interop declarations private to ShellHelper. AssocQueryString looks up strings associated with a
 * file type, and the IShellLink interface with the ShellLink class reads and writes shortcut
 * properties.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Jaltalia.Diagnostics;

public static partial class ShellHelper
{
    /// <summary>
    /// Windows shell functions: file associations (shlwapi) and shell links.
    /// </summary>
    private static class NativeMethods
    {
        /// <summary>
        /// Returns an HRESULT. With a null pszOut it writes the needed length in characters into
        /// pcchOut, so a caller can size the StringBuilder and then call again.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint AssocQueryString(AssocF flags, AssocStr str, string pszAssoc, string? pszExtra, StringBuilder? pszOut, ref uint pcchOut);

        [Flags]
        internal enum AssocF
        {
            /// <summary>
            /// Zero asks for the default lookup with no option flags.
            /// </summary>
            None = 0,
        }

        internal enum AssocStr
        {
            /// <summary>
            /// These values match the shell's ASSOCSTR constants and select the command string or
            /// the executable path.
            /// </summary>
            Command = 1,
            Executable = 2,
        }

        /// <summary>
        /// IShellLinkW; the methods stand in their vtable order.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("000214F9-0000-0000-C000-000000000046")]
        internal interface IShellLink
        {
            /// <summary>
            /// COM calls through slot positions, so inserting, removing or reordering a member here
            /// would call the wrong native method. The StringBuilder passed for pszFile needs a
            /// capacity of at least cchMaxPath characters.
            /// </summary>
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxPath, IntPtr pfd, int fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMaxName);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cchMaxPath);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cchMaxPath);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cchIconPath, out int piIcon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
            void Resolve(IntPtr hwnd, int fFlags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }

        /// <summary>
        /// The shell link class (CLSID_ShellLink).
        /// </summary>
        [ComImport]
        [Guid("00021401-0000-0000-C000-000000000046")]
        internal class ShellLink
        {
        }
    }
}
