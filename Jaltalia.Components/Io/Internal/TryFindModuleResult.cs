using System;

namespace Jaltalia.Io.Internal
{
    /// <summary>
    /// A module counts as found by reference identity with NotFound, not by its name, so even a
    /// found module named "&lt;NotFound&gt;" reports WasModuleFound as true.
    /// </summary>
    internal sealed class TryFindModuleResult
    {
        private TryFindModuleResult()
        {
            ModuleName = "<NotFound>";
        }

        internal static readonly TryFindModuleResult NotFound = new TryFindModuleResult();
        internal string ModuleName { get; }
        internal bool WasModuleFound => this != NotFound;

        internal TryFindModuleResult(string moduleName)
        {
            if (moduleName.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(moduleName));
            }

            ModuleName = moduleName;
        }

        /// <summary>
        ///     Creates and returns a string representation of the current object.
        /// </summary>
        /// <returns>
        ///     A string representation of the current object.
        /// </returns>
        public override string ToString() => ModuleName;
    }
}
