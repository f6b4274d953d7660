namespace Jaltalia.ComponentModel
{
   using System;

   /// <summary>
   /// Marks a list that releases its event handlers on <see cref="IDisposable.Dispose"/>.
   /// </summary>
   public interface IAutoDisposable : IDisposable
   {
   }
}
