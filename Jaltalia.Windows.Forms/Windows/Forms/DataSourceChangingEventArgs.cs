using System;

namespace Jaltalia.Windows.Forms
{
   /// <summary>
   /// Ereignissdaten für das Ereignis <see cref="Internal.JaltaliaBindingSourceBase.DataSourceChanging"/> an.
   /// </summary>
   public sealed class DataSourceChangingEventArgs : EventArgs
   {
      /// <summary>
      /// Erzeugt einer Instanz von <see cref="DataSourceChangingEventArgs"/>.
      /// </summary>
      /// <param name="newDataSource">
      /// Die neue Datenquelle.
      /// </param>
      public DataSourceChangingEventArgs(object newDataSource)
      {
         // The value is stored as given; null is accepted.
         NewDataSource = newDataSource;
      }

      /// <summary>
      /// Liefert die neue Datenquelle.
      /// </summary>
      public object NewDataSource { get; }
   }
}
