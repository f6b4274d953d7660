/*
 * Default implementation behind FormsEnvironmentHelper. It reads screen bounds from
 * Screen.AllScreens and treats DevExpress menu, lookup popup, date popup and tooltip windows as
 * pseudo forms.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.Utils;
using DevExpress.XtraBars.Forms;
using DevExpress.XtraEditors.Popup;
using Screen = System.Windows.Forms.Screen;

namespace Jaltalia.Windows.Forms.Diagnostics.Internal
{
    internal sealed class FormsEnvironmentHelperImplementation : IFormsEnvironmentHelper
    {
        /// <summary>
        /// A new list is built on each read, so it reflects the current monitor setup.
        /// </summary>
        public IList<Rectangle> AllScreenBounds => Screen.AllScreens.Select(screen => screen.Bounds).ToList();

        public bool IsPseudoForm(object form)
        {
            return form is AppMenuForm ||
                form is PopupLookUpEditForm ||
                form is PopupDateEditForm ||
                form is SuperToolTipWindow;
        }
    }
}
