using System.Collections.Generic;
using System.Linq;
using Jaltalia.Windows.Forms.Diagnostics.Internal;

namespace Jaltalia.Windows.Forms.Diagnostics
{
    /// <summary>
    /// Defines members which represent certain environment of the modern Windows Forms application.
    /// </summary>
    public static class FormsEnvironmentHelper
    {
        /// <summary>
        /// This is internal and settable so that screen and form checks can be replaced.
        /// </summary>
        internal static IFormsEnvironmentHelper Instance { get; set; } = new FormsEnvironmentHelperImplementation();

        /// <summary>
        /// Gets the bounds of all accessible screens.
        /// </summary>
        /// <value>The bounds of all accessible screens.</value>
        public static ICollection<System.Drawing.Rectangle> AllScreenBounds => Instance.AllScreenBounds;

        /// <summary>
        /// Returns whether the specified form is a pseudo form.
        /// </summary>
        /// <param name="form">The form to be check.</param>
        /// <returns><see langword="true" /> if the specified form is a pseudo form; otherwise, <see langword="false" />.</returns>
        public static bool IsPseudoForm(object form)
        {
            return Instance.IsPseudoForm(form);
        }

        /// <summary>
        /// Returns whether the specified rectangle is within the ranges of the accessible screens.
        /// </summary>
        /// <param name="rectangle">The rectangle to be check.</param>
        /// <returns><see langword="true" /> if the specified rectangle is within the ranges of the accessible screens; otherwise, <see langword="false" />.</returns>
        public static bool IsInVisibleRange(System.Drawing.Rectangle rectangle)
        {
            // A rectangle that fits inside one screen passes at once. A rectangle that spans
            // several screens passes only if the screens cover its whole area.
            return AllScreenBounds.Any(screen => screen.Contains(rectangle)) || IsValidByCalculatingIntersections(rectangle);
        }

        /// <summary>
        /// This assumes the screens do not overlap; overlapping screens would make the sum count
        /// some area twice. For example, a 200x100 rectangle split 150/50 across two side-by-side
        /// screens gives 15000 + 5000 = 20000, which equals its area.
        /// </summary>
        private static bool IsValidByCalculatingIntersections(System.Drawing.Rectangle rectangle)
        {
            var sum = 0;
            foreach (var screen in AllScreenBounds)
            {
                var intersection = System.Drawing.Rectangle.Intersect(screen, rectangle);
                sum += intersection.Width * intersection.Height;
            }

            return sum == rectangle.Width * rectangle.Height;
        }
    }
}
