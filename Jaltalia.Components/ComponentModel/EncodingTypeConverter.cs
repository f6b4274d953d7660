/*
 * Converts between encoding names and Encoding objects for property editing, offering every
 * installed encoding, ordered by name, as a suggested value while still accepting typed names.
 */
namespace Jaltalia.ComponentModel
{
   using System;
   using System.ComponentModel;
   using System.Globalization;
   using System.Linq;
   using System.Text;

   public sealed class EncodingTypeConverter : TypeConverter
   {
      #region TypeConverter

      public override Boolean GetStandardValuesSupported(ITypeDescriptorContext context) => true;

      public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
      {
         // Each EncodingInfo is resolved through its code page into a full Encoding object, so the
         // list holds encodings rather than names.
         return new StandardValuesCollection(
            Encoding.GetEncodings().OrderBy(info => info.Name).
               Select(info => Encoding.GetEncoding(info.CodePage)).ToList());
      }

      /// <summary>
      /// Not exclusive, so a name outside the offered list can still be entered and is passed to
      /// Encoding.GetEncoding.
      /// </summary>
      public override Boolean GetStandardValuesExclusive(ITypeDescriptorContext context) => false;

      public override Boolean CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
         sourceType == typeof(String);

      public override Boolean CanConvertTo(ITypeDescriptorContext context, Type destinationType) =>
         destinationType == typeof(Encoding);

      public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
      {
         var bodyName = (String)value;

         // A null or blank name falls back to Encoding.Default; any other value must be a string,
         // or the cast above throws.
         return bodyName.IsNullOrWhiteSpace() ? Encoding.Default : Encoding.GetEncoding(bodyName);
      }

      public override Object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, Object value,
         Type destinationType)
      {
         if (value == null)
            throw new ArgumentNullException(nameof(value));

         if (destinationType == typeof(String))
            return ((Encoding)value).BodyName;

         // Any target other than String or Encoding yields null rather than an exception.
         return destinationType == typeof(Encoding) ? value : null;
      }

      #endregion
   }
}
