/*
 * Debugger view of a key definition, exposing its length, primary and unique flags, member infos,
 * and index cache.
 */
namespace Jaltalia.PersistenceFramework.Diagnostics
{
    using System.Linq;
    using Internal;

    internal sealed class KeyDefDebugView<TData>
    where TData : class, new()
    {
        private readonly KeyDefinition<TData> keyDefinition;

        public KeyDefDebugView(KeyDefinition<TData> instance)
        {
            this.keyDefinition = instance;
        }

        public int Length => this.keyDefinition.Length;

        public bool IsPrimaryKey => this.keyDefinition.IsPrimary;

        public bool IsUniqueKey => this.keyDefinition.IsUnique;
        /// <summary>
        /// Copies the members into a new array on every read.
        /// </summary>
        public DataMemberInfoBase<TData>[] keyInfos => this.keyDefinition.ToArray();

        /// <summary>
        /// Null when the key has no cache.
        /// </summary>
        public IndexCache<TData> IndexCache => this.keyDefinition.HasCache ? this.keyDefinition.IndexCache : null;
    }
}
