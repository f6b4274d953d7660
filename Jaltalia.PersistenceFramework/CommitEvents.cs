/*
 * Defines the commit action event and its payload, which carries the data context, the action
 * performed and the affected entities, all set once through an internal constructor.
 */
using Jaltalia.Events;

namespace Jaltalia.PersistenceFramework
{
  public sealed class CommitEvent : ActionEvent<CommitEventPayload>
  {
  }



  public sealed class CommitEventPayload
  {
    internal CommitEventPayload(DataContext context, DataContextAction action, System.Collections.Generic.IEnumerable<IBusinessEntity> entities)
    {
      Context = context;
      Action = action;
      Entities = entities;
    }


    public DataContextAction Action { get; }

    public DataContext Context { get; }

    public System.Collections.Generic.IEnumerable<IBusinessEntity> Entities { get; }
  }
}
