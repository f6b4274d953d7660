namespace Jaltalia.ComponentModel
{
    /// <summary>
    /// Defines the order for enum values in a combo box
    /// </summary>
    public enum EnumSortOrder
    {
        /// <summary>
        /// Sorts the values in the same order as they are defined
        /// </summary>
        Declaration,
        /// <summary>
        /// Sorts the values according to their current localization
        /// </summary>
        LocalizedName
    }
}
