/*
 * Registration flags for the running object table that combine bitwise; 3 sets both.
 */
namespace Jaltalia.Runtime.InteropServices.Internal
{
    using System;

    [Flags]
    internal enum RotFlags
    {
        KeepAlive = 1,
        AllowAnyClient = 2,
    }
}
