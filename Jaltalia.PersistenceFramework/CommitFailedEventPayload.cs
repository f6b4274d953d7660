/*
 * Defines the event for a failed commit, whose payload holds the data context and the exception,
 * both fixed at construction.
 */
using Jaltalia.Events;
using System;

namespace Jaltalia.PersistenceFramework
{
  public sealed class CommitFailedEvent : ActionEvent<CommitFailedEventPayload>
  {
  }



  public sealed class CommitFailedEventPayload
  {
    internal CommitFailedEventPayload(DataContext context, Exception exception)
    {
      Context = context;
      Exception = exception;
    }


    public DataContext Context { get; }

    public Exception Exception { get; }
  }
}
