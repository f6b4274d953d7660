using Jaltalia.Internal;

namespace Jaltalia.Windows.Forms
{
   /// <summary>
   /// Stellt die Basis für ein Search-ViewModel zur Verfügung.
   /// </summary>
   /// <typeparam name="TEntity">
   /// Der Entity-Typ.
   /// </typeparam>
   public abstract class SearchViewModelBase<TEntity> : ViewModelBase where TEntity : IGuiEditable
   {
      /// <summary>
      /// Erzeugt eine Instanz der abstrakten Basis-Klasse.
      /// </summary>
      protected SearchViewModelBase()
      {
      }
   }
}
