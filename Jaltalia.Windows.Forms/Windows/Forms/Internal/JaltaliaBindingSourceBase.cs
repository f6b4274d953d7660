/*
 * Records the creating thread's id and SynchronizationContext when the object is built.
 * MustMarshalEvents and ExecuteInCreationThread use them to send work back to that thread.
 * CurrentChanged is sealed and routed through HandleCurrentChanged, which remembers the last
 * current item and raises ExtendedCurrentChanged only when the reference changes. Setting
 * DataSource raises DataSourceChanging with the new value before the base property changes.
 * IsDisposed is set before the base dispose runs, so OnCurrentChanged and ShouldThrowDataError
 * stop acting during teardown.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Jaltalia.ComponentModel;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework;
using Jaltalia.Windows.Forms.Threading.Tasks;

namespace Jaltalia.Windows.Forms.Internal
{
   /// <summary>
   /// Basis der Jaltalia-BindingSources: Dispose-Zustand, erweitertes CurrentChanged, Ereignisse der aktuellen Entität
   /// und Ausführung im Erzeuger-Thread.
   /// </summary>
   [ToolboxItem(false)]
   public abstract class JaltaliaBindingSourceBase : BindingSource
   {
      /// <summary>
      /// Field initializers run on the constructing thread, so this is the id of the thread that
      /// created the binding source.
      /// </summary>
      private readonly int creationThreadId = Thread.CurrentThread.ManagedThreadId;
      /// <summary>
      /// Can be null when the creating thread has no synchronization context; MustMarshalEvents is
      /// then always false and actions run on the calling thread.
      /// </summary>
      private readonly SynchronizationContext creationContext = SynchronizationContext.Current;
      private object previousCurrent;

      protected JaltaliaBindingSourceBase(IContainer container)
      {
         container?.Add(this);
         Scheduler = TaskHelper.CreateTaskScheduler();
      }

      /// <summary>Der <see cref="TaskScheduler"/> des Erzeuger-Threads.</summary>
      [Browsable(false)]
      public TaskScheduler Scheduler { get; }

      [Browsable(false)]
      public bool IsDisposed { get; private set; }

      /// <summary>Ob Ereignisse in den Erzeuger-Thread umgeleitet werden müssen.</summary>
      [Browsable(false)]
      public bool MustMarshalEvents => Thread.CurrentThread.ManagedThreadId != creationThreadId && creationContext != null;

      public event EventHandler<ExtendedCurrentChangedEventArgs> ExtendedCurrentChanged;

      public event EventHandler<MemberChangedEventArgs> CurrentEntityMemberChanged;

      public event EventHandler<MemberChangingEventArgs> CurrentEntityMemberChanging;

      public event EventHandler<DataContextNotificationEventArgs> DataContextNotification;

      public event EventHandler<DataSourceChangingEventArgs> DataSourceChanging;

      /// <summary>Die Datenquelle; <see cref="DataSourceChanging"/> geht der Änderung voraus.</summary>
      [AttributeProvider(typeof(IListSource))]
      [RefreshProperties(RefreshProperties.Repaint)]
      [DefaultValue(null)]
      public new object DataSource
      {
         get => base.DataSource;
         set
         {
            // Fires only for a different instance; assigning the same object still reaches the
            // base setter but raises no event.
            if (!ReferenceEquals(base.DataSource, value))
               DataSourceChanging?.Invoke(this, new DataSourceChangingEventArgs(value));
            base.DataSource = value;
         }
      }

      public void ExecuteInCreationThread(Action action)
      {
         // Post is asynchronous: from another thread the action runs later on the creation thread
         // and this call returns at once. On the creation thread it runs synchronously.
         if (MustMarshalEvents)
            creationContext.Post(_ => action(), null);
         else
            action();
      }

      protected void ThrowIfDisposed()
      {
         if (IsDisposed)
            throw new ObjectDisposedException(GetType().Name);
      }

      protected sealed override void OnCurrentChanged(EventArgs e)
      {
         // The base runs first, so plain CurrentChanged handlers run before
         // ExtendedCurrentChanged.
         base.OnCurrentChanged(e);
         if (!IsDisposed)
            HandleCurrentChanged();
      }

      /// <summary>Meldet den Wechsel des aktuellen Objekts mit altem und neuem Wert.</summary>
      protected virtual void HandleCurrentChanged()
      {
         // Current is read only when the list has items and the position is valid; otherwise null
         // stands for no item, so clearing the list reports the old item and null.
         object actual = Count > 0 && Position >= 0 ? Current : null;
         object previous = previousCurrent;
         previousCurrent = actual;
         // Moving from item A to item B raises the event with A and B. A CurrentChanged that
         // leaves A current raises nothing.
         if (!ReferenceEquals(previous, actual))
            ExtendedCurrentChanged?.Invoke(this, new ExtendedCurrentChangedEventArgs(previous, actual));
      }

      /// <summary>Ob ein Datenfehler der Bindung weitergeworfen wird.</summary>
      internal virtual bool ShouldThrowDataError(Exception e) => !IsDisposed && EnvironmentHelper.IsRuntimeMode;

      protected override void OnDataError(BindingManagerDataErrorEventArgs e)
      {
         base.OnDataError(e);
         // The base DataError event runs first; after that the exception is rethrown only at
         // runtime and before disposal.
         if (e.Exception != null && ShouldThrowDataError(e.Exception))
            throw e.Exception;
      }

      protected virtual void OnCurrentEntityMemberChanged(object sender, MemberChangedEventArgs e) => CurrentEntityMemberChanged?.Invoke(sender, e);

      protected virtual void OnCurrentEntityMemberChanging(object sender, MemberChangingEventArgs e) => CurrentEntityMemberChanging?.Invoke(sender, e);

      protected virtual void OnDataContextNotification(object sender, DataContextNotificationEventArgs e) => DataContextNotification?.Invoke(sender, e);

      /// <summary>Zur Laufzeit muss eine gesetzte DataMember auf der Datenquelle vorhanden sein.</summary>
      protected void CheckDesignerConfiguration()
      {
         // The check is skipped in design mode and whenever DataSource or DataMember is unset.
         if (EnvironmentHelper.IsDesignMode || DataSource == null || string.IsNullOrEmpty(DataMember))
            return;
         // Find is called with ignoreCase true, so a DataMember of "name" matches a property
         // "Name".
         if (ListBindingHelper.GetListItemProperties(DataSource).Find(DataMember, true) == null)
            throw new InvalidOperationException(JaltaliaErrors.EmptyProperty.FormatWith(GetType().Name, nameof(DataMember)));
      }

      protected override void Dispose(bool disposing)
      {
         // Set first: the base raises change events while it detaches, and handlers skip their work then.
         if (disposing)
            IsDisposed = true;
         base.Dispose(disposing);
      }
   }
}
