/*
 * Gives a debugger a flat view of an entity list. It shows the list's entities, its count, the
 * list's data context and the context its entities belong to. Everything is read straight from the
 * wrapped list.
 */
using System.Diagnostics;
using System.Linq;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework.Diagnostics
{
   internal sealed class EntityListDebugView<TEntity, TData> where TEntity : class, IBusinessEntity<TData> where TData : class,new()
   {
      private readonly EntityListImplementation<TEntity, TData> list;

      public EntityListDebugView( EntityListImplementation<TEntity, TData> list )
      {
         // The list must not be null, because every property reads from it.
         Check.Argument(list, nameof(list));
         this.list = list;
      }

      /// <summary>
      /// RootHidden makes the debugger show the array's elements in place of an Entities node, so
      /// the entities appear directly under the list.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.RootHidden )]
      public object[] Entities
      {
         get
         {
            return list.ToArray();
         }
      }

      public int Count
      {
         get { return list.Count; }
      }

      public DataContextBase ListContext
      {
         get { return list.Context; }
      }

      public DataContextBase EntityContext
      {
         get { return list.EntityContext; }
      }
   }
}
