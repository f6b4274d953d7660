// Stands in for Remotion.Linq.SqlBackend.Utilities.RegistryBase: a keyed registry of handlers with a default filling.
namespace Remotion.Linq.SqlBackend.Utilities
{
  public abstract class RegistryBase<TRegistry, TKey, TItem>
      where TRegistry : RegistryBase<TRegistry, TKey, TItem>, new()
      where TItem : class
  {
    readonly Dictionary<TKey, TItem> items = new Dictionary<TKey, TItem>();

    /// <summary>A registry holding the back end's default items.</summary>
    public static TRegistry CreateDefault ()
    {
      var registry = new TRegistry();
      registry.RegisterDefaults();
      return registry;
    }

    protected abstract void RegisterDefaults ();

    /// <summary>A later registration for the same key replaces the earlier one.</summary>
    public void Register (TKey key, TItem item) => items[key] = item ?? throw new ArgumentNullException (nameof (item));

    public void Register (IEnumerable<TKey> keys, TItem item)
    {
      foreach (var key in keys)
        Register (key, item);
    }

    public bool IsRegistered (TKey key) => items.ContainsKey (key);

    protected TItem GetItemExact (TKey key) => key != null && items.TryGetValue (key, out var item) ? item : null;

    public abstract TItem GetItem (TKey key);
  }
}
