namespace Jaltalia.Windows.Forms.Design
{
   using System;
   using System.Collections.Generic;
   using System.Globalization;

   /// <summary>
   /// Represents an editor for a user-editable collection of <see cref="Int64"/> values.
   /// </summary>
   public sealed class Int64CollectionEditor : JaltaliaCollectionEditorBase
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="Int64CollectionEditor"/> class.
      /// </summary>
      /// <param name="type">The type of the collection for this editor to edit.</param>
      public Int64CollectionEditor(Type type)
         : base(type)
      {
      }

      /// <summary>
      /// Converts the specified array items to strings.
      /// </summary>
      /// <param name="items">The items.</param>
      /// <returns>
      /// An array of strings that represent the specified items.
      /// </returns>
      protected override IEnumerable<String> ItemsToStrings(Object[] items)
      {
         // Items that are not Int64 are skipped and do not appear in the text.
         foreach (var item in JaltaliaAssert.IsNotNull(items, nameof(items)))
         {
            if (item is Int64 number)
            {
               // Uses the current culture, the same culture Parse uses below, so the numbers
               // round-trip.
               yield return number.ToString(CultureInfo.CurrentCulture);
            }
         }
      }

      /// <summary>
      /// Converts the specified strings to an array of value objects. If the set of strings match the original value objects, the original objects are returned.
      /// </summary>
      /// <param name="strings">The strings that represent the value objects to create.</param>
      /// <param name="orgItems">The original value objects before editing.</param>
      /// <returns>An array of created or original value objects.</returns>
      protected override IEnumerable<Object> StringsToItems(String[] strings, Object[] orgItems)
      {
         if (strings == null || orgItems == null)
         {
            return orgItems;
         }

         var items = new List<Object>();

         foreach (var numberText in strings)
         {
            // Parse throws FormatException for text that is not a number and OverflowException
            // outside the Int64 range. Either exception leaves the OK click.
            items.Add(Int64.Parse(numberText.Trim(), CultureInfo.CurrentCulture));
         }

         var anotherCollection = true;
         if (items.Count == orgItems.Length)
         {
            int j;
            for (j = 0; j < items.Count; j++)
            {
               // Boxed Int64 values compare by value here, not by reference.
               if (!items[j].Equals(orgItems[j]))
               {
                  break;
               }
            }

            // j reaches Count only when every element matched in order.
            if (j == items.Count)
            {
               anotherCollection = false;
            }
         }

         if (anotherCollection)
         {
            return items;
         }

         // Returning the original array lets the form detect "unchanged" by reference.
         return orgItems;
      }
   }
}
