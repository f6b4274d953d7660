using System.Globalization;

namespace Jaltalia.Mocks.DataBinding
{
	/// <summary>
	/// Member description by name only: the display name is the member name in every culture.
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

		public bool IsReadOnly { get; internal set; }

		public Type MemberType { get; internal set; } = typeof(object);
	}
}
