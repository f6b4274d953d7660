using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Test.Internal
{
   /// <summary>
   /// Finds the controls and components of a form by name for coded UI tests and keeps what it found. A name may be a
   /// dotted path through user controls ("customerControl.nameEdit"); each part is a field of its owner (so commands and
   /// bar items are found too) or else a control of that name in its owner's control tree.
   /// </summary>
   internal sealed class ControlsForForm
   {
      private const BindingFlags fieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
      private readonly Form form;
      private readonly Dictionary<string, IComponent> components = new Dictionary<string, IComponent>(StringComparer.Ordinal);

      internal ControlsForForm(Form form)
      {
         this.form = form ?? throw new ArgumentNullException(nameof(form));
      }

      internal IComponent GetControl(string controlName)
      {
         if (components.TryGetValue(controlName, out IComponent component) && !(component is Control { IsDisposed: true }))
            return component;

         object owner = form;
         foreach (string part in controlName.Split('.'))
         {
            component = Find(owner, part) ?? throw new InvalidOperationException(FormErrors.CodedUiTestControlNotFound.FormatWith(controlName));
            owner = component;
         }

         components[controlName] = component;
         return component;
      }

      private static IComponent Find(object owner, string name)
      {
         for (Type type = owner.GetType(); type != null; type = type.BaseType)
         {
            if (type.GetField(name, fieldFlags)?.GetValue(owner) is IComponent component)
               return component;
         }

         return (owner as Control)?.Controls.Find(name, true).FirstOrDefault();
      }
   }
}
