/*
 * A metadata column whose only set value is the name passed in.
 */
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Mocks.Data
{
    public sealed class MetaColumnMock : MetaColumn
    {
        internal MetaColumnMock(string name)
        {
            Name = name;
        }
    }
}
