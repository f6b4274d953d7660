using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Jaltalia.ComponentModel
{
	/// <summary>
	/// Stellt einen <see cref="TypeConverter"/> bereit, der <see cref="Windows.Forms.ViewModelBase">ViewModels</see> versteht.
	/// </summary>
	public sealed class ViewModelTypeConverter : TypeConverterBase
	{
		/// <summary>
		/// Standard-Konstruktor
		/// </summary>
		public ViewModelTypeConverter()
		{
		}

		/// <summary>
		/// gets the type of the base class (<see cref="Windows.Forms.ViewModelBase"/>)
		/// </summary>
		protected override Type BaseType
		{
			// The converter only offers types derived from ViewModelBase.
			get { return typeof(Windows.Forms.ViewModelBase); }
		}

		/// <summary>
		/// Gets all types accepted for assignment, excluding types whose name ends with "Base".
		/// </summary>
		/// <param name="allTypes">alle Typen von der ViewModel-Klasse in der Assembly</param>
		/// <returns><see cref="IEnumerable{T}"/> with the accepted types</returns>
		protected override IEnumerable<Type> GetStandardValuesCore(IEnumerable<Type> allTypes)
		{
			// The check ignores case, so any type whose name ends in "base" in any case, abstract
			// or not, is never offered.
			return base.GetStandardValuesCore(allTypes).Where(type => !type.Name.EndsWith("Base", StringComparison.OrdinalIgnoreCase)); //Base-Klasse niemals zurückgeben
		}
	}
}
