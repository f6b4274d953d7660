/*
 * Turns qualifying messages sent to a hidden native window into BroadcastOccurred events. The
 * singleton registers a window class and creates the window only on Win32NT platforms. WindowProc
 * handles each message sent to that window: it reads the message type from the clipboard format
 * name and the parameters from a global atom, then raises the event. Any other message goes to
 * DefWindowProc. On application exit, ApplicationExit destroys the window and unregisters the
 * class.
 */
using System;
using System.Windows.Forms;
using Jaltalia.Diagnostics;
using Jaltalia.Windows.Forms;

namespace Jaltalia.ComponentModel.Internal
{
	using Runtime = Jaltalia.Windows.Forms.Runtime;

	/// <summary>
	/// Provides a mechanism to listen for application-wide broadcast notifications.
	/// </summary>
	public sealed class BroadcastListener
	{
		private const string className = "TPUtilWindow";
		private const uint minMessageId = 0xC000;
		private const uint maxMessageId = 0xFFFF;
		private const ushort minAtomId = 0xC000;
		private const ushort maxAtomId = 0xFFFF;
		private const int minNotificationKind = 0;
		private const int maxNotificationKind = 5;

		private static readonly JaltaliaLog logger = JaltaliaLog<BroadcastListener>.Log;
		private static BroadcastListener instance;

		/// <summary>
		/// Gets a singleton instance of <see cref="BroadcastListener"/> class.
		/// </summary>
		/// <value>The instance of <see cref="BroadcastListener"/> class.</value>
		public static BroadcastListener Instance
		{
			// Created on first access; later reads return the same object.
			get { return instance ?? (instance = new BroadcastListener()); }
		}

		/// <summary>
		/// Held in a field so the delegate behind the function pointer given to the native class
		/// stays reachable for the listener's lifetime.
		/// </summary>
		private readonly WndProc wndProc;
		private short classAtom;
		private IntPtr windowHandle;

		/// <summary>
		/// Occurs when a broadcast is received by an application on current machine.
		/// </summary>
		public event System.EventHandler<BroadcastEventArgs> BroadcastOccurred;

		private BroadcastListener()
		{
			Application.ApplicationExit += ApplicationExit;

			this.wndProc = WindowProc;
			// Broadcast window messages exist on Windows only; elsewhere the listener receives nothing.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return;
			var ndc = new Runtime.InteropServices.Internal.WindowClass
				{
					lpszClassName = className,
					lpfnWndProc = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(this.wndProc)
				};

			classAtom = Runtime.InteropServices.Internal.NativeMethods.RegisterClass(ndc);

			int lastWin32Error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
			// A zero atom means registration failed, but error 1410 is tolerated and window
			// creation still proceeds.
			if ((classAtom == 0) && (lastWin32Error != 1410))
			{
				throw new System.ComponentModel.Win32Exception(lastWin32Error);
			}

			windowHandle = Runtime.InteropServices.Internal.NativeMethods.CreateWindowEx(0x00000080, className, "BroadcastListener", 0x80000000, 0, 0, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

			if (windowHandle == IntPtr.Zero)
			{
				throw new System.ComponentModel.Win32Exception();
			}
		}

		private IntPtr WindowProc(IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam)
		{
			// All three ranges must match: message 0xC123, wParam 0xC010 and lParam 2 pass, while
			// lParam 6 falls through to DefWindowProc.
			if ((message >= minMessageId) && (message <= maxMessageId) &&
				 ((int)wParam >= minAtomId) && ((int)wParam <= maxAtomId) &&
				 ((int)lParam >= minNotificationKind) && ((int)lParam <= maxNotificationKind))
			{
				string messageType = Runtime.InteropServices.Internal.NativeMethods.GetClipboardFormatName(message);
				string parameters = Runtime.InteropServices.Internal.NativeMethods.GlobalGetAtomName((ushort)wParam).Replace('\u001E', '|');

				// Non-fatal exceptions from subscribers are logged here instead of escaping into
				// the window procedure.
				try
				{
					BroadcastOccurred?.Invoke(this, new BroadcastEventArgs(messageType, parameters, (BroadcastNotificationKind)lParam));
				}
				catch (Exception ex) when (!ex.IsFatal())
				{
					logger.Error("BroadcastListener", ex);
				}

				return IntPtr.Zero;
			}

			return Runtime.InteropServices.Internal.NativeMethods.DefWindowProc(hWnd, message, wParam, lParam);
		}

		private void ApplicationExit(object sender, EventArgs e)
		{
			// Each handle is reset after release, so a repeated call does nothing.
			if (windowHandle != IntPtr.Zero)
			{
				Runtime.InteropServices.Internal.NativeMethods.DestroyWindow(windowHandle);
				windowHandle = IntPtr.Zero;
			}

			if (classAtom != 0)
			{
				Runtime.InteropServices.Internal.NativeMethods.UnregisterClass(className, IntPtr.Zero);
				classAtom = 0;
			}

			// The handler detaches itself, so cleanup is not registered again.
			Application.ApplicationExit -= ApplicationExit;
		}

		private delegate IntPtr WndProc(IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam);
	}
}
