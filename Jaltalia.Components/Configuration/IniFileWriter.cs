/*
 * Writes one name/value pair into a section of an INI file through the native
 * WritePrivateProfileString call, and turns a false result into a Win32Exception carrying the last
 * Win32 error code.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using Jaltalia.Internal;

namespace Jaltalia.Configuration
{
    public sealed class IniFileWriter
    {
        private readonly string filename;

        public IniFileWriter(string filename)
        {
            this.filename = filename;
        }

        public void Write(string section, string name, string value)
        {
            if (!NativeMethods.WritePrivateProfileString(section, name, value, filename)) throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
