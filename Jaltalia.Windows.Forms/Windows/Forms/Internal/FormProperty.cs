/*
 * Names form-level properties; GridLayout is currently the only member.
 */
using System.Windows.Forms;


#pragma warning disable IDE1006

namespace Jaltalia.Windows.Forms.Internal
{
    internal enum FormProperty
    {
        GridLayout,
    }
}
