// ReSharper disable IdentifierTypo
namespace Jaltalia.Windows.Forms
{
    /// <summary>
    /// Defines the names of view model parameters
    /// </summary>
    public static class ViewModelParameterNames
    {
        /// <summary>
        /// The name of parameter containing the parent view model.
        /// </summary>
        public const string ParentViewModel = "ParentViewModel";
    }
}
