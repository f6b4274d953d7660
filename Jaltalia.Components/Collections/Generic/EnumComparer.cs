/*
 * Orders enum values by the text of their names, compared ordinally and ignoring case, so values
 * sort alphabetically rather than by number. The non-generic Compare ranks nulls first, then
 * non-enum objects, then enums, and forwards pairs of enums to the generic Compare, which rejects
 * nulls.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Jaltalia.Collections.Generic
{
    public sealed class EnumComparer : IComparer<Enum>, IComparer
    {
        #region Public Properties

        public static EnumComparer Default { get; } = new EnumComparer();
        #endregion

        #region Public Methods

        int IComparer.Compare(object? x, object? y)
        {
            if (x == y)
            {
                return 0;
            }

            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            Enum? xEnum = x as Enum;
            Enum? yEnum = y as Enum;
            if (xEnum == null)
            {
                // Two non-enum objects compare as equal.
                return yEnum != null ? -1 : 0;
            }

            return yEnum != null
                    ? this.Compare(xEnum, yEnum)
                    : 1;
        }

        public int Compare(Enum? x, Enum? y)
        {
            if (x == null)
            {
                throw new ArgumentNullException(nameof(x));
            }
            if (y == null)
            {
                throw new ArgumentNullException(nameof(y));
            }
            // Example: Red against Blue gives a positive result, since 'r' follows 'b' once case
            // is ignored.
            return StringComparer.OrdinalIgnoreCase.Compare(x.ToString(), y.ToString());
        }
        #endregion
    }
}
