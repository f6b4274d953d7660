/*
 * Gives a debugger a view of an entity reference without reading its contents when it is not
 * loaded. In that case Count is zero and Items is empty. Kind shows the reference's short type
 * name. Target shows the qualified type name of the referenced entity.
 */
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework.Diagnostics
{
   internal sealed class EntityReferenceDebugView<TEntity, TData, TRefEntity> where TEntity : BusinessEntity<TEntity, TData>, new() where TData : class, new() where TRefEntity : BusinessEntityBase, IBusinessEntity, new()
   {
      private readonly BusinessEntity<TEntity, TData>.EntityReference<TRefEntity> reference;

      public EntityReferenceDebugView( BusinessEntity<TEntity, TData>.EntityReference<TRefEntity> reference )
      {
         this.reference = reference;
      }

      public int Count
      {
         get
         {
            // An unloaded reference reports zero here rather than asking the reference for its
            // count.
            if (!IsLoaded)
               return 0;

            return reference.Count;
         }
      }

      public string Kind
      {
         get { return TypeDisplayHelper.GetShortTypeName(reference.GetType()); }
      }

      public bool IsLoaded
      {
         get { return reference.IsLoaded; }
      }

      /// <summary>
      /// Target is static because it depends only on the generic argument TRefEntity and not on any
      /// particular reference.
      /// </summary>
      public static string Target
      {
         get { return TypeDisplayHelper.GetQualifiedTypeName(typeof(TRefEntity)); }
      }

      public IEnumerable<TRefEntity> Items
      {
         get
         {
            // This mirrors Count: an unloaded reference yields an empty sequence rather than its
            // internal items.
            if (!IsLoaded)
               return Enumerable.Empty<TRefEntity>();

            return reference.InternalItems;
         }
      }
   }
}
