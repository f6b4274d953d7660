/*
 * Reference member info stub whose flags tests set through internal setters; IsReferenceLoaded
 * returns true for any entity.
 */
namespace Jaltalia.Mocks.DataBinding
{
	internal sealed class ReferenceMemberInfoMock : MemberInfoMock, IReferenceMemberInfo
	{
		public ReferenceMemberInfoMock(string memberName) : base(memberName)
		{
		}

		#region IReferenceMemberInfo Members

		public bool IsAggregateMember { get; internal set; }

		public bool IsSingle { get; internal set; }

		public bool MustClone { get; internal set; }

		public bool MustExist { get; internal set; }

		public bool IsReferenceLoaded(object entity) => true;

		#endregion
	}
}
