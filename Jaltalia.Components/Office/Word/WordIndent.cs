/*
 * Immutable left and right indent values; the parameterless constructor sets both to zero.
 */
namespace Jaltalia.Office.Word
{
    public sealed class WordIndent
    {
        public WordIndent() : this(0, 0)
        {
        }

        public WordIndent(int left, int right)
        {
            this.Left = left;
            this.Right = right;
        }

        public int Left { get; }
        public int Right { get; }
    }
}
