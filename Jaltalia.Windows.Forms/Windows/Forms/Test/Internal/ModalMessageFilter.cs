using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Jaltalia.Windows.Forms.Test.Internal
{
   /// <summary>
   /// Message filter active while a modal loop runs: reports each modal form once, with its name and (for message
   /// boxes) the message text, when it has become the active form.
   /// </summary>
   internal sealed class ModalMessageFilter : IMessageFilter
   {
      private readonly Action<string, string> modalFormActivated;
      private Form reportedForm;

      internal ModalMessageFilter(Action<string, string> modalFormActivated)
      {
         this.modalFormActivated = modalFormActivated ?? throw new ArgumentNullException(nameof(modalFormActivated));
      }

      internal void Reset() => reportedForm = null;

      public bool PreFilterMessage(ref System.Windows.Forms.Message m)
      {
         Form form = Form.ActiveForm;
         if (form == null || !form.Modal || !form.Visible || ReferenceEquals(form, reportedForm))
            return false;

         reportedForm = form;
         string message = form is XtraMessageBoxForm messageBox
            ? messageBox.Message?.Text
            : form.Controls.OfType<Label>().FirstOrDefault()?.Text;
         modalFormActivated(form.Name.Length == 0 ? form.GetType().Name : form.Name, message ?? string.Empty);
         return false;
      }
   }
}
