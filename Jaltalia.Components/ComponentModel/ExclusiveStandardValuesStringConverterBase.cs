namespace Jaltalia.ComponentModel
{
   using System.ComponentModel;

   /// <summary>
   /// Specifies string conversion that uses a standard set of values from <see cref="StringConverter.GetStandardValues"/>.
   /// </summary>
   public abstract class ExclusiveStandardValuesStringConverterBase : StringConverter
   {
      #region DataTypeToStringConverter

      /// <summary>
      /// Exclusive, so the editor offers only the values returned by GetStandardValues.
      /// </summary>
      public sealed override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

      public sealed override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => true;

      #endregion
   }
}
