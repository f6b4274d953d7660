/*
 * Null-tolerant helpers for DevExpress layout items that remove an item from its parent and treat
 * visibility as Always for visible and Never for hidden.
 */
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;

namespace Jaltalia.Windows.Forms
{
    public static class LayoutItemExtensions
    {
        public static void Remove(this BaseLayoutItem item)
        {
            if (item != null)
                item.Parent?.Remove(item);
        }

        public static bool IsVisible(this BaseLayoutItem item)
        {
            if (item == null)
                return false;

            // Any visibility value other than Always reads as not visible.
            return item.Visibility == LayoutVisibility.Always;
        }

        public static void SetVisible(this BaseLayoutItem item, bool value)
        {
            if (item != null)
                item.Visibility = value ? LayoutVisibility.Always : LayoutVisibility.Never;
        }
    }
}
