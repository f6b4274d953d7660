using System.Collections.Generic;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    using Jaltalia.PersistenceFramework;

    /// <summary>
    /// Covariant in TEntity, so a search form for a derived entity can stand in for one of its base
    /// class.
    /// </summary>
    public interface IJaltaliaSearchForm<out TEntity>
        where TEntity : class
    {
        /// <summary>
        /// performs a search operation, normally involving a modal dialog control
        /// </summary>
        TEntity Search(IDictionary<string, object> parameters);
    }
}
