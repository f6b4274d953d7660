/*
 * Collects the BaseEdit and GridControl instances held in fields of a ContainerControl, and
 * recursively those of the UserControl instances held in its fields, keyed by a dot-joined path of
 * control names. Execute starts the walk with an empty path. GetControls joins GetControlsCore for
 * the current level with a recursive call for each nested UserControl, and all sequences stay lazy
 * until Execute turns them into a dictionary. Every level applies the same writable-only filter,
 * so with the flag set a read-only UserControl is neither returned nor descended into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using Jaltalia.Reflection;
using Jaltalia.Windows.Forms.Internal;

namespace Jaltalia.Windows.Forms
{
   /// <summary>
   /// Diese Klasse erlaubt, Controls zu suchen.
   /// </summary>
   public sealed class ControlFinder
   {
      /// <summary>
      /// Root of the walk; set once in the constructor and never null.
      /// </summary>
      private readonly ContainerControl containerControl;
      private readonly bool regardOnlyWritableControls;

      /// <summary>
      /// Erzeugt eine Instanz des <see cref="ControlFinder"/>.
      /// </summary>
      /// <param name="containerControl">
      /// Das zu durchsuchende Container-Control.
      /// </param>
      /// <param name="regardOnlyWritableControls">
      /// Wenn auf <c>True</c> gesetzt, dann werden nur schreibbare Controls gesucht,
      /// ansonsten von das generell Controls
      /// </param>
      /// <exception cref="ArgumentNullException">
      /// <paramref name="containerControl"/> is <c>Null</c>
      /// </exception>
      public ControlFinder(ContainerControl containerControl, bool regardOnlyWritableControls = false)
      {
         this.containerControl = containerControl ?? throw new ArgumentNullException(nameof(containerControl));
         this.regardOnlyWritableControls = regardOnlyWritableControls;
      }

      /// <summary>
      /// Sucht alle Controls.
      /// </summary>
      /// <returns>
      /// Liefert alle gesuchten Controls.
      /// </returns>
      public IDictionary<string, Control> Execute()
      {
         // ToDictionary throws ArgumentException when two controls produce the same key, for
         // example two fields at one level whose controls share a Name.
         return GetControls(containerControl, string.Empty, regardOnlyWritableControls).ToDictionary(item => item.Key, item => item.Value);
      }

      private static IEnumerable<KeyValuePair<string, Control>> GetControls(
         ContainerControl control, 
         string path,
         bool regardOnlyWritableControls)
      {
         IEnumerable<KeyValuePair<string, Control>> controls = GetControlsCore(control, path, regardOnlyWritableControls);
         // A nested user control extends the path by its own Name: a UserControl named "ucAddress"
         // holding an editor named "txtStreet" yields the key "ucAddress.txtStreet".
         foreach (UserControl childControl in Find<UserControl>(control, regardOnlyWritableControls))
         {
            controls = controls.Concat(GetControls(childControl, GetControlName(childControl, path), regardOnlyWritableControls));
         }

         return controls;
      }

      private static IEnumerable<KeyValuePair<string, Control>> GetControlsCore(
         ContainerControl control,
         string path,
         bool regardOnlyWritableControls)
      {
         return Find<BaseEdit>(control, regardOnlyWritableControls).Cast<Control>().Concat(Find<GridControl>(control, regardOnlyWritableControls))
             .Select(item => new KeyValuePair<string, Control>(GetControlName(item, path), item));
      }

      private static IEnumerable<T> Find<T>(ContainerControl control, bool regardOnlyWritableControls) where T : Control
      {
         // Controls are found through the field infos of the runtime type, not through the
         // Controls collection, so a control added at run time without a field is not found.
         foreach (var info in control.GetType().GetFieldInfos(typeof(T), false))
         {
            T childControl = (T)info.GetValue(control);
            // Fields that are not yet assigned are skipped.
            if (childControl == null)
            {
               continue;
            }

            if (regardOnlyWritableControls)
            {
               if (ReadOnlyInformation.Get(childControl).GetIsReadOnly(childControl))
               {
                  continue;
               }
            }

            yield return childControl;
         }
      }

      /// <summary>
      /// At the root the path is empty, so the key is the bare Name.
      /// </summary>
      private static string GetControlName(Control control, string path)
      {
         if (!path.IsNullOrEmpty())
         {
            return path + "." + control.Name;
         }

         return control.Name;
      }
   }
}
