namespace Jaltalia.Office.Excel.Internal
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class containing a sorted list of distinct integers, with fast lookup by binary search in <see cref="Contains"/>.
    /// </summary>
    internal sealed class ExcelColumnNumberHelper
    {
        private readonly int[] numbers;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelColumnNumberHelper"/> class with the specified numbers.
        /// </summary>
        /// <param name="numbers">The numbers to store.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="numbers"/> is <c>null</c>.</exception>
        /// <exception cref="System.InvalidOperationException"><paramref name="numbers"/> contains no elements.</exception>
        internal ExcelColumnNumberHelper(IEnumerable<int> numbers)
        {
            if (numbers == null)
            {
                throw new System.ArgumentNullException(nameof(numbers));
            }

            if (!numbers.Any())
            {
                throw new System.InvalidOperationException(ComponentErrors.NoElements);
            }

            // Duplicates are dropped and the rest sorted ascending, so Contains can binary search;
            // for input 5, 2, 5, 9 the array is 2, 5, 9.
            this.numbers = numbers.Distinct().OrderBy(number => number).ToArray();

            Count = this.numbers.Length;
            // Safe only because the empty check above guarantees at least one element, so First is
            // the smallest number.
            First = this.numbers[0];
        }

        internal int Count { get; }

        internal int First { get; }

        internal IEnumerable<int> Numbers => numbers;

        /// <summary>
        /// On a hit, position is the index of the number; on a miss, it is the index where the
        /// number would be inserted to keep the array sorted.
        /// </summary>
        internal bool Contains(int number, out int position)
        {
            int bottom = 0;
            int top = numbers.Length - 1;

            while (top >= bottom)
            {
                position = (top + bottom) / 2;
                var diff = number - numbers[position];

                if (diff == 0)
                {
                    return true;
                }
                else if (diff < 0)
                {
                    top = position - 1;
                }
                else
                {
                    bottom = position + 1;
                }
            }

            // After the loop bottom is the first index whose value exceeds the number; with 2, 5,
            // 9 and a search for 6, position is 2.
            position = bottom;
            return false;
        }
    }
}
