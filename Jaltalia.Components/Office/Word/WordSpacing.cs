/*
 * Immutable before and after spacing values; the parameterless constructor sets both to zero.
 */
namespace Jaltalia.Office.Word
{
    public sealed class WordSpacing
    {
        public WordSpacing() : this(0, 0)
        {
        }

        public WordSpacing(int before, int after)
        {
            this.Before = before;
            this.After = after;
        }

        public int Before { get; }
        public int After { get; }
    }
}
