using System;

namespace Jaltalia.Windows.Forms
{
   /// <summary>
   /// Erweiterte Ereignisdaten für den Current Changed.
   /// </summary>
   public sealed class ExtendedCurrentChangedEventArgs : EventArgs
   {
      /// <summary>
      /// Internal, so only this library raises the event; either value may be null.
      /// </summary>
      internal ExtendedCurrentChangedEventArgs(object previous, object actual)
      {
         PreviousCurrent = previous;
         ActualCurrent = actual;
      }

      /// <summary>
      /// Liefert den aktuellen Wert.
      /// </summary>
      public object ActualCurrent { get; }

      /// <summary>
      /// Liefert den vorher gültigen Wert.
      /// </summary>
      public object PreviousCurrent { get; }
   }
}
