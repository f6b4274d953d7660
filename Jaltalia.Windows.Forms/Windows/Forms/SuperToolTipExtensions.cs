/*
 * Reads and writes a DevExpress SuperToolTip's title, footer and body by position: the first
 * ToolTipTitleItem is the title, the second is the footer, and the first item whose exact type is
 * ToolTipItem is the body. Getters return an empty string when the item is absent. SetFooter
 * inserts an empty title first if there is none, so the footer always sits at title index 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Utils;

namespace Jaltalia.Windows.Forms
{
    public static class SuperToolTipExtensions
    {
        /// <summary>
        /// getItem picks one item from the title items in their order; a null pick or null text
        /// gives an empty string.
        /// </summary>
        private static string GetTitleCore(SuperToolTip superToolTip, Func<IEnumerable<ToolTipTitleItem>, ToolTipTitleItem> getItem)
        {
            if (superToolTip == null)
                throw new ArgumentNullException(nameof(superToolTip));

            return getItem(superToolTip.Items.OfType<ToolTipTitleItem>())?.Text ?? string.Empty;
        }

        public static string GetTitle(this SuperToolTip superToolTip)
        {
            return GetTitleCore(superToolTip, Enumerable.FirstOrDefault);
        }

        public static void SetTitle(this SuperToolTip superToolTip, string value)
        {
            if (superToolTip == null)
                throw new ArgumentNullException(nameof(superToolTip));

            var item = superToolTip.Items.OfType<ToolTipTitleItem>().FirstOrDefault();
            if (item != null)
                item.Text = value;
            else
                superToolTip.Items.AddTitle(value);
        }

        public static string GetFooter(this SuperToolTip superToolTip)
        {
            // Takes the second title item; for example, items [title "A", body, title "B"] give
            // "B".
            return GetTitleCore(superToolTip, list => list.ElementAtOrDefault(1));
        }

        public static void SetFooter(this SuperToolTip superToolTip, string value)
        {
            if (superToolTip == null)
                throw new ArgumentNullException(nameof(superToolTip));

            // Without this placeholder, on a tooltip with no title the footer would become the
            // first title item and GetTitle would return it.
            if (superToolTip.Items.OfType<ToolTipTitleItem>().Any() == false)
                superToolTip.Items.AddTitle(string.Empty);

            var item = superToolTip.Items.OfType<ToolTipTitleItem>().ElementAtOrDefault(1);
            if (item != null)
                item.Text = value;
            else
                superToolTip.Items.AddTitle(value);
        }

        public static string GetBody(this SuperToolTip superToolTip)
        {
            if (superToolTip == null)
                throw new ArgumentNullException(nameof(superToolTip));

            // The exact type check skips derived item types, such as title items, so they are
            // never taken for the body.
            var item = superToolTip.Items.OfType<ToolTipItem>().FirstOrDefault(candidate => candidate.GetType() == typeof(ToolTipItem));
            return item?.Text ?? string.Empty;
        }

        public static void SetBody(this SuperToolTip superToolTip, string value)
        {
            if (superToolTip == null)
                throw new ArgumentNullException(nameof(superToolTip));

            // Reuses the existing body item or adds a new one holding the value.
            var item =
                superToolTip.Items.OfType<ToolTipItem>().FirstOrDefault(candidate => candidate.GetType() == typeof(ToolTipItem)) ??
                    superToolTip.Items.Add(value);

            item.Text = value;

            // Text longer than 75 characters raises MaxWidth to 500 when it is smaller; for
            // example, 80 characters with MaxWidth 300 gives 500, while 600 stays as it is, and a
            // null value changes nothing.
            if (value?.Length > 75 && superToolTip.MaxWidth < 500)
                superToolTip.MaxWidth = 500;
        }
    }
}
