/*
 * Wraps the user32, ole32 and kernel32 calls of the Windows Forms layer behind static methods that
 * check one cached platform flag. On Windows each wrapper forwards to a private extern whose
 * EntryPoint maps the Core-suffixed name to the real export. Elsewhere it returns the API's own
 * failure value (false or IntPtr.Zero) or emulates the call with managed Windows Forms state. The
 * name helpers and the window class externs at the end have no such check and call the native
 * library directly. A static test override can force key state ahead of both paths.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace Jaltalia.Windows.Forms.Runtime.InteropServices.Internal
{
   /// <summary>
   /// Windows-API-Aufrufe der Windows-Forms-Schicht. Fenster-, Fokus-, Tasten- und Zwischenablage-Aufrufe haben
   /// außerhalb von Windows einen verwalteten Ersatz oder bleiben ohne Wirkung.
   /// </summary>
   internal static class NativeMethods
   {
      internal const int S_OK = 0;

      /// <summary>
      /// Read once when the type initializes. Win32NT covers every NT-based Windows, so any other
      /// platform value selects the fallbacks.
      /// </summary>
      private static readonly bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

      /// <summary>Für Tests: solange gesetzt, gilt nur diese Taste als gedrückt.</summary>
      internal static Keys? NextIsKeyPressedKey { get; set; }

      internal static bool IsKeyPressed(Keys key)
      {
         // While the override is set, it alone decides on every platform: with F5 forced,
         // IsKeyPressed(Keys.F5) is true and every other key is false. Being static, it applies to
         // all callers until it is set back to null.
         if (NextIsKeyPressedKey.HasValue)
            return NextIsKeyPressedKey.Value == key;
         // GetKeyState sets the high bit of its short result for a key that is down, which makes
         // the value negative. Off Windows no key counts as pressed.
         return isWindows && GetKeyState((int)key) < 0;
      }

      internal static void SetForegroundWindow(Form form)
      {
         // Reading form.Handle creates the window handle if it does not exist yet. The HandleRef
         // keeps the form reachable during the native call, and the native result is dropped.
         if (isWindows)
            SetForegroundWindow(new HandleRef(form, form.Handle));
      }

      internal static bool OpenIcon(HandleRef hWnd)
      {
         if (isWindows)
            return OpenIconCore(hWnd);
         if (Control.FromHandle(hWnd.Handle) is Form form)
            form.WindowState = FormWindowState.Normal;
         return true;
      }

      /// <summary>
      /// These fallbacks return false or IntPtr.Zero, the values the native calls use for failure,
      /// so callers' failure paths also apply off Windows.
      /// </summary>
      internal static bool CloseWindow(HandleRef hWnd) => isWindows && CloseWindowCore(hWnd);

      internal static IntPtr GetWindow(HandleRef hWnd, GetWindowCommand command) => isWindows ? GetWindowCore(hWnd, command) : IntPtr.Zero;

      internal static bool SetWindowPos(HandleRef hWnd, HandleRef hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags flags) =>
         isWindows && SetWindowPosCore(hWnd, hWndInsertAfter, x, y, cx, cy, flags);

      /// <summary>
      /// Begin, Defer and EndDeferWindowPos form one sequence: each DeferWindowPos result is the
      /// handle for the next call and finally for EndDeferWindowPos. Off Windows the chain carries
      /// IntPtr.Zero and ends with false.
      /// </summary>
      internal static IntPtr BeginDeferWindowPos(int numWindows) => isWindows ? BeginDeferWindowPosCore(numWindows) : IntPtr.Zero;

      internal static IntPtr DeferWindowPos(HandleRef hWinPosInfo, HandleRef hWnd, HandleRef hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags flags) =>
         isWindows ? DeferWindowPosCore(hWinPosInfo, hWnd, hWndInsertAfter, x, y, cx, cy, flags) : IntPtr.Zero;

      internal static bool EndDeferWindowPos(HandleRef hWinPosInfo) => isWindows && EndDeferWindowPosCore(hWinPosInfo);

      /// <summary>Das Fenster mit dem Eingabefokus; außerhalb von Windows das aktive Control des aktiven Formulars.</summary>
      internal static IntPtr GetFocus()
      {
         if (isWindows)
            return GetFocusCore();
         // Follows ActiveControl through nested container controls to the innermost one, e.g.
         // form, then user control, then its active text box. With no active form the result is
         // IntPtr.Zero.
         Control control = Form.ActiveForm;
         while (control is ContainerControl container && container.ActiveControl != null)
            control = container.ActiveControl;
         return control?.Handle ?? IntPtr.Zero;
      }

      internal static int OleGetClipboard(ref ComTypes.IDataObject data)
      {
         if (isWindows)
            return OleGetClipboardCore(ref data);
         // data becomes null when the managed clipboard object does not implement the COM
         // IDataObject interface, yet S_OK is still returned, so callers must test data for null.
         data = Clipboard.GetDataObject() as ComTypes.IDataObject;
         return S_OK;
      }

      internal static string GetClipboardFormatName(uint format)
      {
         // The buffer holds 256 characters. The API returns the count copied, or 0 for an unknown
         // format or an error, which yields an empty string; longer names are cut to fit.
         var name = new StringBuilder(256);
         return GetClipboardFormatName(format, name, name.Capacity) > 0 ? name.ToString() : string.Empty;
      }

      internal static string GlobalGetAtomName(ushort atom)
      {
         var name = new StringBuilder(256);
         return GlobalGetAtomName(atom, name, name.Capacity) > 0 ? name.ToString() : string.Empty;
      }

      [DllImport("user32.dll")]
      private static extern short GetKeyState(int virtualKey);

      /// <summary>
      /// Overload of the public Form wrapper; its HandleRef parameter is what makes the wrapper's
      /// call resolve to this extern.
      /// </summary>
      [DllImport("user32.dll")]
      [return: MarshalAs(UnmanagedType.Bool)]
      private static extern bool SetForegroundWindow(HandleRef hWnd);

      [DllImport("user32.dll", EntryPoint = "OpenIcon")]
      [return: MarshalAs(UnmanagedType.Bool)]
      private static extern bool OpenIconCore(HandleRef hWnd);

      [DllImport("user32.dll", EntryPoint = "CloseWindow")]
      [return: MarshalAs(UnmanagedType.Bool)]
      private static extern bool CloseWindowCore(HandleRef hWnd);

      [DllImport("user32.dll", EntryPoint = "GetWindow")]
      private static extern IntPtr GetWindowCore(HandleRef hWnd, GetWindowCommand command);

      [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
      [return: MarshalAs(UnmanagedType.Bool)]
      private static extern bool SetWindowPosCore(HandleRef hWnd, HandleRef hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags flags);

      [DllImport("user32.dll", EntryPoint = "BeginDeferWindowPos")]
      private static extern IntPtr BeginDeferWindowPosCore(int numWindows);

      [DllImport("user32.dll", EntryPoint = "DeferWindowPos")]
      private static extern IntPtr DeferWindowPosCore(HandleRef hWinPosInfo, HandleRef hWnd, HandleRef hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags flags);

      [DllImport("user32.dll", EntryPoint = "EndDeferWindowPos")]
      [return: MarshalAs(UnmanagedType.Bool)]
      private static extern bool EndDeferWindowPosCore(HandleRef hWinPosInfo);

      [DllImport("user32.dll", EntryPoint = "GetFocus")]
      private static extern IntPtr GetFocusCore();

      [DllImport("ole32.dll", EntryPoint = "OleGetClipboard")]
      private static extern int OleGetClipboardCore(ref ComTypes.IDataObject data);

      /// <summary>
      /// CharSet.Unicode binds these to the wide-character exports, so the StringBuilder sizes
      /// count characters.
      /// </summary>
      [DllImport("user32.dll", CharSet = CharSet.Unicode)]
      private static extern int GetClipboardFormatName(uint format, StringBuilder name, int maxCount);

      [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
      private static extern uint GlobalGetAtomName(ushort atom, StringBuilder name, int size);

      /// <summary>
      /// Returns the class atom, or 0 on failure; SetLastError lets Marshal.GetLastWin32Error
      /// report the cause. WindowClass is a class, so it is passed by reference as the pointer the
      /// API expects.
      /// </summary>
      [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      internal static extern short RegisterClass(WindowClass windowClass);

      [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      [return: MarshalAs(UnmanagedType.Bool)]
      internal static extern bool UnregisterClass(string className, IntPtr instance);

      /// <summary>
      /// Returns IntPtr.Zero on failure, with the error code kept as for RegisterClass.
      /// </summary>
      [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      internal static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, uint style, int x, int y, int width, int height,
         IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

      [DllImport("user32.dll")]
      [return: MarshalAs(UnmanagedType.Bool)]
      internal static extern bool DestroyWindow(IntPtr hWnd);

      [DllImport("user32.dll")]
      internal static extern IntPtr DefWindowProc(IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam);
   }

   /// <summary>Befehle für <see cref="NativeMethods.GetWindow"/>.</summary>
   internal enum GetWindowCommand : uint
   {
      /// <summary>
      /// Passed unchanged to GetWindow, so each value must equal the Win32 constant of the same
      /// name.
      /// </summary>
      GW_HWNDFIRST = 0,
      GW_HWNDLAST = 1,
      GW_HWNDNEXT = 2,
      GW_HWNDPREV = 3,
      GW_OWNER = 4,
      GW_CHILD = 5
   }

   /// <summary>Flags für SetWindowPos/DeferWindowPos.</summary>
   [Flags]
   internal enum SetWindowPosFlags : uint
   {
      /// <summary>
      /// Flags combine with bitwise OR and go unchanged to SetWindowPos and DeferWindowPos.
      /// </summary>
      SWP_NOSIZE = 0x0001,
      SWP_NOMOVE = 0x0002,
      SWP_NOZORDER = 0x0004,
      SWP_NOACTIVATE = 0x0010,
      SWP_SHOWWINDOW = 0x0040,
      SWP_HIDEWINDOW = 0x0080,
      SWP_NOOWNERZORDER = 0x0200
   }

   /// <summary>Die Fensterklasse (WNDCLASS) für RegisterClass.</summary>
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
   internal sealed class WindowClass
   {
      /// <summary>
      /// Sequential layout maps the fields in declaration order onto the native structure, so none
      /// may be reordered, added or removed.
      /// </summary>
      public WindowClassStyles style;
      /// <summary>
      /// Pointer to the window procedure. Windows keeps calling it for windows of the class, so
      /// what it points to must stay valid while the class is registered.
      /// </summary>
      public IntPtr lpfnWndProc;
      public int cbClsExtra;
      public int cbWndExtra;
      public IntPtr hInstance;
      public IntPtr hIcon;
      public IntPtr hCursor;
      public IntPtr hbrBackground;
      public string lpszMenuName;
      public string lpszClassName;
   }
}
