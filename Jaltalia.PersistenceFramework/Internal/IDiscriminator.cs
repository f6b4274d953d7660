/*
 * Discriminator contract that builds LINQ expressions testing whether an entity matches or fails
 * to match. The typed form also writes the default value into data and tests data directly.
 */
using System.Linq.Expressions;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IDiscriminator
    {
        Expression GetMatchExpression(Expression entity);
        Expression GetNoMatchExpression(Expression entity);
        bool IsDefaultDiscriminator { get; }
        string PropertyName { get; }
    }

    internal interface IDiscriminator<in TData> : IDiscriminator
        where TData : class, new()
    {
        void SetDefault(TData data);
        bool Matches(TData data);
    }
}
