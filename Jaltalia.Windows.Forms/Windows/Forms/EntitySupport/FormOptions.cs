using System;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    /// <summary>Options controlling the creation of controls.</summary>
    [Flags]
    public enum FormOptions
    {
        /// <summary>
        /// <c>None</c>
        /// </summary>
        None = 0, // ReSharper disable UnusedMember.Global

        /// <summary>
        /// <c>Keep Alive</c> means: keep this <see cref="System.Windows.Forms.Form" />
        /// open after its input is processed.
        /// </summary>
        KeepAlive = 1 << 0,

        /// <summary>
        /// <c>Force New</c> means: do not look if an edit form for this data
        /// object is currently in use but creates a new instance in any case.
        /// </summary>
        ForceNew = 1 << 1
    }
}
