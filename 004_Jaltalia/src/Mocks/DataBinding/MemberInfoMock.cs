using System;
using System.Globalization;

namespace Jaltalia.Mocks.DataBinding
{
    /// <summary>
    /// Describes a member by its name only; the name is also its display name in every culture.
    /// </summary>
    internal class MemberInfoMock : IMemberInfo
    {
        public MemberInfoMock(string memberName)
        {
            MemberName = memberName;
        }

        public string MemberName { get; }

        public string DisplayName => MemberName;

        public string GetCultureSpecificName(CultureInfo cultureInfo) => MemberName;

        public bool IsReadOnly => false;

        public Type MemberType => typeof(object);
    }
}
