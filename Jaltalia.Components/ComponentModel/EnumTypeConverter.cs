namespace Jaltalia.ComponentModel
{
   using Collections.Generic;
   using Globalization;
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Linq;
   using System.Threading;

   /// <summary>
   /// Use attributes to control behavior. For example with any attribute class 
   /// <see cref="TAttribute"/>, set the <see cref="DisplayNameAttribute"/> to the name of
   /// your choice. This will be the named used when available.
   /// </summary>
   /// <typeparam name="TAttribute">
   /// The type of attribute used to find allowed enumerations.
   /// </typeparam>
   public sealed class EnumTypeConverter<TAttribute> : TypeConverterBase
      where TAttribute : Attribute
   {
      #region Types

      /// <summary>
      /// Built once for each TAttribute the first time Values is read, and read-only after that.
      /// </summary>
      private static ReadOnlyDictionary<Type, String> values;

      #endregion

      #region Properties

      protected sealed override Type BaseType => typeof(Enum);

      protected sealed override Type RequiredAttributeType => typeof(TAttribute);

      #endregion

      #region Methods

      protected sealed override IEnumerable<Type> GetStandardValuesCore(IEnumerable<Type> allTypes) =>
          base.GetStandardValuesCore(allTypes.Where(type => type.IsEnum));

      public static ReadOnlyDictionary<Type, String> Values =>
          LazyInitializer.EnsureInitialized(ref values, CreateValues);

      /// <summary>
      /// Maps each enum type that carries TAttribute to its display name, falling back as
      /// DisplayNames.GetDisplayName decides.
      /// </summary>
      private static ReadOnlyDictionary<Type, String> CreateValues() =>
          new ReadOnlyDictionary<Type, String>(
      JaltaliaAssert.IsNotNull(new EnumTypeConverter<TAttribute>().GetStandardValues(), "collection").
         Cast<Type>().
         ToDictionary(type => type, DisplayNames.GetDisplayName));

      #endregion
   }
}
