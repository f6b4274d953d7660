using System.Collections;

namespace Jaltalia.ComponentModel
{
    /// <summary>
    /// Base interface for hierarchical structured data types.
    /// </summary>
    public interface ITreeNode
    {
        /// <summary>
        /// Gets the Children.
        /// </summary>
        IList Children { get; }
    }
}
