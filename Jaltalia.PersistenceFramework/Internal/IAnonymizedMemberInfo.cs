namespace Jaltalia.PersistenceFramework.Internal
{
    /// <summary>
    /// Marks a member whose value is anonymized for anonymized rows.
    /// </summary>
    public interface IAnonymizedMemberInfo : IMemberInfo
    {
    }
}
