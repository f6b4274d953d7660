/*
 * Maps layout names to form type handles; the empty string is the unnamed layout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Jaltalia.Windows.Forms.EntitySupport.Internal
{
    internal sealed class LayoutDictionary : ConcurrentDictionary<string, ICollection<RuntimeTypeHandle>>
    {
    }
}
