using System;

namespace Jaltalia.Windows.Forms.Commands
{
    /// <summary>Options controlling the creation of a <see cref="T:DevExpress.Utils.SuperToolTip" />.</summary>
    [Flags]
    public enum SuperToolTipOptions
    {
        /// <summary>
        /// There is no zero member, so an empty combination has no name.
        /// </summary>
        ShowShortcutInTitle = 1, // 0x00000001

        ShowShortcutInFooter = 2, // 0x00000002

        BracketShortcut = 4, // 0x00000004

        ShowTextInTitle = 8, // 0x00000008

        ShowTooltipInBody = 16, // 0x00000010

        /// <summary>
        /// Combines 1, 4, 8 and 16 into 29 (0x1D). ShowShortcutInFooter is the only flag left out.
        /// </summary>
        Default = ShowTooltipInBody | ShowTextInTitle | BracketShortcut | ShowShortcutInTitle, // 0x0000001D
    }
}
