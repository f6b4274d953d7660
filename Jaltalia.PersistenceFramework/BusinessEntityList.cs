/*
 * Keeps a keyed, sortable binding list of business entities that belongs to a data context, and
 * adds lookup, creation and localized selection by subkey. Every AddNew and GetOrAddNew overload
 * funnels into the abstract InternalAddNew with an optional concrete type and the subkey's values.
 * Key lookups build an EntityKey and scan the list through TryGet. Enumeration goes through the
 * abstract ToList, so foreach and LINQ in this class read whatever the derived list returns there.
 * TryGetLocalized picks an entity by locale ID, falling back from the UI culture to the assembly's
 * neutral resource language, then to a fixed preference list, then to the first item.
 */
using Jaltalia.ComponentModel;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.Reflection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace Jaltalia.PersistenceFramework
{
  public abstract class BusinessEntityList<TEntity> : SortableBindingList<TEntity>, IKeyedItem<EntityKey>, IEnumerable<TEntity>, IEnumerable
      where TEntity : class, IBusinessEntity
  {
    /// <summary>
    /// Locale IDs tried in this order as the last fallback in TryGetLocalized.
    /// </summary>
    private static readonly IEnumerable<long> preferredLcids = new[] { 1033L, 1031L };


    internal BusinessEntityList()
    {
    }


    public abstract DataContextBase Context { get; }

    /// <summary>Raised for the actions of the data context of the list.</summary>
    public abstract event EventHandler<DataContextNotificationEventArgs> DataContextNotification;


    public abstract EntityKey Key { get; }


    /// <summary>
    /// Exposes the key's values while keeping them out of editor completion and property grids.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
    public object[] Keys
    {
      get { return Key.Values; }
    }


    [Browsable(false)]
    public abstract bool IsReadOnly { get; }


    /// <summary>
    /// Controls how string subkeys passed to Get and TryGet compare; the EntityKey is created with
    /// the negated flag.
    /// </summary>
    protected abstract bool IsSubKeyCaseSensitive { get; }


    /// <summary>
    /// Sealed at false so no derived list can turn it on.
    /// </summary>
    protected sealed override bool AutoRemoveOnDelete
    {
      get { return false; }
    }




    /// <summary>
    /// All AddNew overloads forward to InternalAddNew with the concrete type, or null when none is
    /// given, and the subkey values, or null when there is no subkey.
    /// </summary>
    public TEntity AddNew()
    {
      return InternalAddNew(null, null);
    }


    public TEntity AddNew<TConcreteEntity>()
        where TConcreteEntity : class, TEntity, new()
    {
      return InternalAddNew(typeof(TConcreteEntity), null);
    }


    public TEntity AddNew(EntityKey subkey)
    {
      // The key is checked before its Values are read.
      Check.Key(subkey);
      return InternalAddNew(null, subkey.Values);
    }


    public TEntity AddNew<TConcreteEntity>(EntityKey subkey)
        where TConcreteEntity : class, TEntity, new()
    {
      Check.Key(subkey);
      return InternalAddNew(typeof(TConcreteEntity), subkey.Values);
    }


    public TEntity AddNew(string subkey)
    {
      return InternalAddNew(null, new object[] { Check.Argument(subkey, nameof(subkey)) });
    }


    public TEntity AddNew<TConcreteEntity>(string subkey)
        where TConcreteEntity : class, TEntity, new()
    {
      return InternalAddNew(typeof(TConcreteEntity), new object[] { Check.Argument(subkey, nameof(subkey)) });
    }


    /// <summary>
    /// A struct subkey cannot be null, so it is boxed into a one-element array without a check.
    /// </summary>
    public TEntity AddNew<T>(T subkey)
        where T : struct, IComparable
    {
      return InternalAddNew(null, new object[] { subkey });
    }




    public abstract void Reconcile<TDto>(IEnumerable<TDto> dtoList, IMemberInfo entityKeyInfo,
        Action<TDto, IAggregateRoot> addEntityAction = null, Action<TEntity> deleteEntityAction = null,
        Action<TEntity, TDto> reconcileEntityAction = null) where TDto : class;




    /// <summary>
    /// Searches with the predicate first and creates an entity with the subkey only when no item
    /// matches; the new entity is not tested against the predicate.
    /// </summary>
    public TEntity GetOrAddNew<T>(Func<TEntity, bool> predicate, T subkey)
        where T : struct, IEquatable<T>, IComparable, IComparable<T>
    {
      TEntity result;
      return TryGet(predicate, out result)
          ? result
          : InternalAddNew(null, new object[] { subkey });
    }


    public TEntity GetOrAddNew<T, TConcreteEntity>(Func<TConcreteEntity, bool> predicate, T subkey)
        where T : struct, IEquatable<T>, IComparable, IComparable<T>
        where TConcreteEntity : class, TEntity, new()
    {
      TEntity result;
      // PredicateConverter counts items of other concrete types as no match, so a list holding
      // only other subtypes always gets a new entity.
      return TryGet(new PredicateConverter<TConcreteEntity>(predicate).Predicate, out result)
          ? result
          : InternalAddNew(typeof(TConcreteEntity), new object[] { subkey });
    }


    public TEntity GetOrAddNew(Func<TEntity, bool> predicate, string subkey)
    {
      TEntity result;
      return TryGet(predicate, out result)
          ? result
          : InternalAddNew(null, new object[] { Check.Argument(subkey, nameof(subkey)) });
    }


    public TEntity GetOrAddNew<TConcreteEntity>(Func<TConcreteEntity, bool> predicate, string subkey)
        where TConcreteEntity : class, TEntity, new()
    {
      TEntity result;
      return TryGet(new PredicateConverter<TConcreteEntity>(predicate).Predicate, out result)
          ? result
          : InternalAddNew(typeof(TConcreteEntity), new object[] { Check.Argument(subkey, nameof(subkey)) });
    }


    public TEntity GetOrAddNew(Func<TEntity, bool> predicate, EntityKey subkey)
    {
      TEntity result;
      if (TryGet(predicate, out result))
      {
        return result;
      }

      // The subkey is validated only on the add path, so it goes unchecked whenever the predicate
      // finds a match.
      Check.Key(subkey);
      return InternalAddNew(null, subkey.Values);
    }


    public TEntity GetOrAddNew<TConcreteEntity>(Func<TConcreteEntity, bool> predicate, EntityKey subkey)
        where TConcreteEntity : class, TEntity, new()
    {
      TEntity result;
      if (TryGet(new PredicateConverter<TConcreteEntity>(predicate).Predicate, out result))
      {
        return result;
      }

      Check.Key(subkey);
      return InternalAddNew(typeof(TConcreteEntity), subkey.Values);
    }




    public TEntity Get(string subkey)
    {
      return Get(EntityKey.Create(subkey, !IsSubKeyCaseSensitive));
    }


    public TEntity Get<T>(T subkey)
        where T : struct, IEquatable<T>, IComparable, IComparable<T>
    {
      return Get(EntityKey.Create(subkey));
    }


    public TEntity Get(EntityKey subkey)
    {
      TEntity result;
      if (!TryGet(subkey, out result))
      {
        // The exception reports the full key: the list's own Key combined with the missing subkey.
        throw ExceptionBuilder.EntityNotFound<TEntity>(Key.Add(subkey));
      }

      return result;
    }


    public bool TryGet(EntityKey subkey, [MaybeNullWhen(false), NotNullWhen(true)] out TEntity entity)
    {
      Check.Key(subkey);
      // Linear scan that reduces each item's key with InternalGetValueAsKey and compares it to the
      // subkey with ==. The first match in enumeration order wins, and null means none was found.
      entity = this.FirstOrDefault(item => ((IKeyedItem<EntityKey>)item).Key.InternalGetValueAsKey() == subkey);
      return entity != null;
    }


    public bool TryGet(string subkey, [MaybeNullWhen(false), NotNullWhen(true)] out TEntity entity)
    {
      return TryGet(EntityKey.Create(subkey, !IsSubKeyCaseSensitive), out entity);
    }


    public bool TryGetBySubkey<T>(T subkey, [MaybeNullWhen(false), NotNullWhen(true)] out TEntity entity)
        where T : struct, IEquatable<T>, IComparable, IComparable<T>
    {
      return TryGet(EntityKey.Create(subkey), out entity);
    }


    private TEntity TryGetLocalizedCore(long lcid, Func<TEntity, long> getLcid)
    {
      // Keeps the low eight bits; for example, lcid 0x0C07 gives a neutral value of 0x07.
      const long neutralLcidMask = 0xFFL;

      // We're only interested in primary language, dropping SUBLANG
      long neutralLcid = lcid & neutralLcidMask;

      TEntity neutralMatch = default;
      TEntity neutralCultureMatch = default;

      // An exact match returns at once. Otherwise the last item equal to the neutral value and the
      // last item sharing the masked value are remembered, and the first of these is preferred.
      // For lcid 0x0C07, items 0x0407 and 0x07 yield the 0x07 item; with only 0x0407 present, that
      // item is returned.
      foreach (TEntity entity in this)
      {
        long entityLcid = getLcid(entity);

        // Check for exact match
        if (entityLcid == lcid)
        {
          return entity;
        }

        // Check for match on neutral language
        if (entityLcid == neutralLcid)
        {
          neutralMatch = entity;
        }

        // Check for match on the same neutral language but different sub language
        if ((entityLcid & neutralLcidMask) == neutralLcid)
        {
          neutralCultureMatch = entity;
        }
      }

      return neutralMatch ?? neutralCultureMatch;
    }


    [EditorBrowsable(EditorBrowsableState.Never)]
    public TEntity TryGetLocalized(Func<TEntity, long> getLcid)
    {
      // An empty list returns null before getLcid is validated.
      if (!Any())
      {
        return default;
      }

      if (getLcid == null)
      {
        throw new ArgumentNullException(nameof(getLcid));
      }

      TEntity result;

      // First, try to get the result from the current user's culture.
      result = TryGetLocalizedCore(Context.UiCulture.LCID, getLcid);
      if (result != null)
      {
        return result;
      }

      // Next, try to get the result from from the assembly's neutral resource language.
      NeutralResourcesLanguageAttribute attribute = typeof(TEntity).Assembly
          .GetCustomAttributes<NeutralResourcesLanguageAttribute>(false)
          .FirstOrDefault();

      if (attribute != null)
      {
        try
        {
          // GetCultureInfo throws CultureNotFoundException, an ArgumentException, for an unknown
          // name, and control then drops through to the preference list.
          result = TryGetLocalizedCore(CultureInfo.GetCultureInfo(attribute.CultureName).LCID, getLcid);
          if (result != null)
          {
            return result;
          }
        }
        catch (ArgumentException)
        {
          // CultureName was invalid.
        }
      }

      // Last, try to get the result from a list of preferred cultures (in order) until a match is found.
      foreach (long cultureLcid in preferredLcids)
      {
        result = TryGetLocalizedCore((int)cultureLcid, getLcid);
        if (result != null)
        {
          return result;
        }
      }

      // If there's no matching result based on the above criteria, just return the first one.
      return this.FirstOrDefault();
    }




    /// <summary>
    /// Implemented by derived lists; every caller in this class relies on checkAllowNew defaulting
    /// to true.
    /// </summary>
    internal abstract TEntity InternalAddNew(Type concreteType, object[] subKeys, bool checkAllowNew = true);




    public abstract void Refresh();




    public abstract TEntity[] ToArray();


    public abstract List<TEntity> ToList();




    /// <summary>
    /// Hides the base enumerator with one over ToList. Because the class re-lists
    /// IEnumerable&lt;TEntity&gt;, LINQ calls such as FirstOrDefault also bind here.
    /// </summary>
    public new IEnumerator<TEntity> GetEnumerator()
    {
      return ToList().GetEnumerator();
    }


    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }




    /// <summary>
    /// Adapts a predicate over a concrete subtype into one over TEntity for the base TryGet.
    /// </summary>
    private sealed class PredicateConverter<TConcreteEntity>
        where TConcreteEntity : class, TEntity, new()
    {
      private readonly Func<TConcreteEntity, bool> predicate;

      internal PredicateConverter(Func<TConcreteEntity, bool> predicate)
      {
        this.predicate = Check.Argument(predicate, nameof(predicate));
      }


      internal bool Predicate(TEntity entity)
      {
        // Items that are not TConcreteEntity yield false without calling the wrapped predicate.
        return entity is TConcreteEntity concreteEntity && predicate(concreteEntity);
      }
    }
  }
}
