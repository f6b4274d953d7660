/*
 * Flags for where a module search looks, plus two preset combinations.
 */
using System;

namespace Jaltalia.Io.Internal
{
    [Flags]
    internal enum FindModuleOptions
    {
        SearchDirectory = 1,
        SearchSubdirectories = 2,
        SearchParentDirectory = 4,
        SearchParentSubdirectories = 8,
        /// <summary>
        /// 1|2|4|8, so every search location is included.
        /// </summary>
        FindApplication = 15,
        /// <summary>
        /// 2|8, so only the two subdirectory flags are included.
        /// </summary>
        FindModule = 10,
    }
}
