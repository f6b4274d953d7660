/*
 * Extends member metadata with reference details, including a per-entity check of whether the
 * reference is loaded.
 */
namespace Jaltalia
{
  public interface IReferenceMemberInfo : IMemberInfo
  {
    bool IsAggregateMember { get; }
    bool IsReferenceLoaded(object entity);
    bool IsSingle { get; }
    bool MustClone { get; }
    bool MustExist { get; }
  }
}
