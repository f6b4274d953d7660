/*
 * Pairs a reference's metadata with a member's metadata.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IMirroredMemberInfo
    {
        IReferenceInfo ReferenceInfo { get; }
        IMemberInfo MemberInfo { get; }
    }
}
