namespace Jaltalia.Reflection
{
    /// <summary>
    /// Represents a single difference found while comparing two object graphs.
    /// </summary>
    public readonly struct CompareDifference
    {
        /// <summary>
        /// Gets hierarchical representation for the difference.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Gets the left hand value where the difference was.
        /// </summary>
        public object Left { get; }

        /// <summary>
        /// Gets the right hand value where the difference was.
        /// </summary>
        public object Right { get; }

        /// <summary>
        /// Path uses dotted property names and [index] segments, e.g. "Orders[2].Count".
        /// </summary>
        internal CompareDifference(string path, object left, object right)
        {
            this.Path = path;
            this.Left = left;
            this.Right = right;
        }
    }
}
