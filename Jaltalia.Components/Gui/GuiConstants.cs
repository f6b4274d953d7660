/*
 * Shared string constants for the GUI: binding and id name suffixes, and an internal GUI namespace
 * string.
 */
namespace Jaltalia.Gui
{
    public static class GuiConstants
    {
        public const string BindingSuffix = "Binding";
        public const string IdSuffix = "Id";
        /// <summary>
        /// The namespace for GUI.
        /// </summary>
        internal const string Namespace = "http://jaltalia.example/Jaltalia/Gui";
    }
}
