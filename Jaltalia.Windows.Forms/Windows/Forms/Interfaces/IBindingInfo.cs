/*
 * Extends IControlInfo with the Windows Forms Binding that the control info carries.
 */
using System.Collections.Generic; // ReSharper disable UnusedMemberInSuper.Global
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Interfaces
{
    using Jaltalia.Gui;

    internal interface IBindingInfo : IControlInfo
    {
        Binding Binding { get; }
    }
}
