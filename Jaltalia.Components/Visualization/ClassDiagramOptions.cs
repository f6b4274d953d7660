/*
 * Flags selecting what a class diagram shows; All ORs the six flags, which sum to 1+2+4+8+16+32 =
 * 63.
 */
using System;

namespace Jaltalia.Visualization
{
    [Flags]
    public enum ClassDiagramOptions
    {
        None = 0,
        Methods = 1,
        ClearNames = 2,
        Colorize = 4,
        Properties = 8,
        PropertiesOfTypeEntity = 16,
        RootBorder = 32,
        All = Methods | ClearNames | Colorize | Properties | PropertiesOfTypeEntity | RootBorder
    }
}
