namespace Jaltalia.Windows.Forms.Design
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Text;

   /// <summary>
   /// Represents an editor for a user-editable dictionary of key/value pairs.
   /// </summary>
   public sealed class DictionaryEditor : JaltaliaCollectionEditorBase
   {
      /// <summary>
      /// Maps each character that must be escaped to the letter written after a backslash, e.g. a
      /// tab becomes "\t" and '=' becomes "\=". Escaping '=' keeps the first unescaped '=' as the
      /// only key/value separator.
      /// </summary>
      private static readonly Dictionary<char, char> escapeChars = new Dictionary<char, char>
      {
         {'\t', 't'},
         {'\r', 'r'},
         {'\n', 'n'},
         {'=', '='},
         {'\\', '\\'}
      };

      /// <summary>
      /// Reverse map used by Unescape. ToDictionary throws on duplicate keys, so every replacement
      /// letter in escapeChars must be unique.
      /// </summary>
      private static readonly Dictionary<char, char> unescapeChars = escapeChars.ToDictionary(item => item.Value, item => item.Key);

      /// <summary>
      /// Initializes a new instance of the <see cref="DictionaryEditor"/> class.
      /// </summary>
      /// <param name="type">The type of the collection for this editor to edit.</param>
      public DictionaryEditor(Type type)
         : base(type)
      {
         Caption = FormMessages.DictionaryEditorCaption;
         Instruction = FormMessages.DictionaryEditorInstruction;
      }

      /// <summary>
      /// Converts the specified array items to strings.
      /// </summary>
      /// <param name="items">The items.</param>
      /// <returns>
      /// An array of strings that represent the specified items.
      /// </returns>
      // ReSharper disable once ParameterTypeCanBeEnumerable.Local
      protected override IEnumerable<String> ItemsToStrings(Object[] items)
      {
         // Cast throws InvalidCastException if any item is not a KeyValuePair<String, String>.
         return items.Cast<KeyValuePair<String, String>>().Select(PairToString);
      }

      /// <summary>
      /// Converts the specified strings to an array of value objects. If the set of strings match the original value objects, the original objects are returned.
      /// </summary>
      /// <param name="strings">The strings that represent the value objects to create.</param>
      /// <param name="orgItems">The original value objects before editing.</param>
      /// <returns>An array of created or original value objects.</returns>
      protected override IEnumerable<Object> StringsToItems(String[] strings, Object[] orgItems)
      {
         // With nothing to compare, the original items are handed back unchanged.
         if (strings == null || orgItems == null)
         {
            return orgItems;
         }

         // StringToPair throws for any line without an unescaped '='.
         var items = strings.Select(text => (Object)StringToPair(text)).ToList();

         if (items.Count != orgItems.Length)
         {
            return items;
         }

         for (var i = 0; i < items.Count; i++)
         {
            if (!AreEqual((KeyValuePair<String, String>)items[i], (KeyValuePair<String, String>)orgItems[i]))
            {
               return items;
            }
         }

         // Returning the very same array tells the form that nothing changed, because it compares
         // old and new items by reference.
         return orgItems;
      }

      /// <summary>
      /// Called when the result has been edited by the user. Replaces the original value with the new value.
      /// </summary>
      /// <param name="editValue">The original value.</param>
      /// <param name="value">An array of new values.</param>
      /// <returns>The new value.</returns>
      // ReSharper disable once ParameterTypeCanBeEnumerable.Local
      protected override Object SetItems(Object editValue, Object[] value)
      {
         // Only an IDictionary<String, String> is updated in place. Any other edit value is
         // returned untouched.
         if (editValue is IDictionary<String, String> dictionary)
         {
            // Clearing first leaves the dictionary holding only the edited pairs, so removed lines
            // drop their entries.
            dictionary.Clear();
            dictionary.Add(value.Cast<KeyValuePair<String, String>>());

            return dictionary;
         }

         return editValue;
      }

      private static Boolean AreEqual(KeyValuePair<String, String> left, KeyValuePair<String, String> right)
      {
         return left.Key == right.Key && left.Value == right.Value;
      }

      private static String PairToString(KeyValuePair<String, String> pair)
      {
         // Example: key "a=b" and value "x<tab>y" give "a\=b=x\ty".
         return Escape(pair.Key) + '=' + Escape(pair.Value);
      }

      private static KeyValuePair<String, String> StringToPair(String text)
      {
         // The first unescaped '=' splits the line. A typed "a=b=c" gives key "a" and value "b=c",
         // because Unescape leaves a bare '=' alone.
         var position = FindUnescapedEqualsSign(text);
         if (position < 0)
         {
            throw new InvalidOperationException(FormErrors.EqualsSignExpected.FormatWith(text));
         }

         // The key is the unescaped text before the sign and the value is the unescaped text after
         // it. Either may be empty.
         return new KeyValuePair<String, String>(Unescape(text.Left(position)), Unescape(text.Substring(position + 1)));
      }

      /// <summary>
      /// A backslash toggles the escaped state, so "\\" is an escaped backslash. In "a\\=b" the '='
      /// at index 3 is the separator, while "a\=b" has no separator and returns -1.
      /// </summary>
      private static Int32 FindUnescapedEqualsSign(String text)
      {
         var escaped = false;

         for (var i = 0; i < text.Length; i++)
         {
            switch (text[i])
            {
               case '=':
                  if (!escaped)
                  {
                     return i;
                  }

                  // An escaped '=' uses up the backslash, so the next character starts unescaped.
                  escaped = false;
                  break;
               case '\\':
                  escaped = !escaped;
                  break;
               default:
                  escaped = false;
                  break;
            }
         }

         return -1;
      }

      private static String Escape(String text)
      {
         var builder = new StringBuilder(text);

         // Runs backwards so each insertion only shifts characters already handled. Running
         // forwards would revisit a replaced '\' or '=' and escape it again without end.
         for (var i = builder.Length - 1; i >= 0; i--)
         {
            if (escapeChars.TryGetValue(builder[i], out var replacement))
            {
               builder[i] = replacement;
               builder.Insert(i, '\\');
            }
         }

         return builder.ToString();
      }

      private static String Unescape(String text)
      {
         var builder = new StringBuilder(text);

         // The bound is Length - 1 because a trailing backslash has no partner and stays as it is.
         // A decoded character is never rescanned, so "\\t" becomes a backslash followed by 't'.
         // Unknown pairs such as "\x" are kept verbatim.
         for (var i = 0; i < builder.Length - 1; i++)
         {
            if (builder[i] == '\\' && unescapeChars.TryGetValue(builder[i + 1], out var replacement))
            {
               builder[i] = replacement;
               builder.Remove(i + 1, 1);
            }
         }

         return builder.ToString();
      }
   }
}
