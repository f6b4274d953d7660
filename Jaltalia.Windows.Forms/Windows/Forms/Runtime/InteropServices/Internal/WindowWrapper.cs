using System;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Runtime.InteropServices.Internal
{
   /// <summary>
   /// An <see cref="IWin32Window"/> for a raw window handle, e.g. as owner of a dialog.
   /// </summary>
   internal sealed class WindowWrapper : IWin32Window
   {
      internal WindowWrapper(IntPtr handle)
      {
         Handle = handle;
      }

      public IntPtr Handle { get; }
   }
}
