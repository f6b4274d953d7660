using Jaltalia.PersistenceFramework;
using Jaltalia.PersistenceFramework.Internal;
using System;

namespace Jaltalia.PersistenceFramework
{
  /// <summary>
  /// Provides specific data context notifications.
  /// </summary>
  public sealed class DataContextNotificationEventArgs : EventArgs
  {
    #region Constructors

    /// <summary>
    /// Internal so that only the persistence framework raises these notifications; both values are
    /// stored as given, with no null check on the context.
    /// </summary>
    internal DataContextNotificationEventArgs(DataContext context, DataContextAction action)
    {
      this.Context = context;
      this.Action = action;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the owning data context.
    /// </summary>
    /// <value>
    /// A <see cref="DataContext" /> that represents the current data context.
    /// </value>
    public DataContext Context
    {
      // Get-only auto property, so the context is fixed at construction and handlers cannot swap
      // it.
      get;
    }
    /// <summary>
    /// Gets the type of action taken by the data context.
    /// </summary>
    /// <value>
    /// A <see cref="DataContextAction" /> enumeration value that describes the action.
    /// </value>
    public DataContextAction Action
    {
      get;
    }

    #endregion
  }
}
