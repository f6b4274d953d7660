/*
 * Applies per-field input settings to controls under a ContainerControl and serves as a read-only
 * controller for the entity graph edited there. Execute gathers every editable entity reachable
 * from the root and finds the controls with ControlFinder. It matches them to IInputControlInfo
 * entries by FieldName, then sets tab order, tab stop and mandatory colour. It also records which
 * members are bound to non-editable controls and which controls are required, and last registers
 * itself for each gathered entity. The required-field queries, ResetReadOnlyMembers and the
 * IReadOnlyController members read only what Execute leaves behind, and Dispose unregisters from
 * the same entity set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Jaltalia.Gui;
using Jaltalia.Gui.Internal;
using Jaltalia.Internal;
using Jaltalia.PersistenceFramework;

namespace Jaltalia.Windows.Forms
{
   /// <summary>
   /// Übernimmt die Konfiguration der Input-Informationen.
   /// </summary>
   public sealed class InputControlManipulator : IReadOnlyController, IDisposable
   {
      /// <summary>
      /// Per entity, the members bound to non-editable controls; filled by AppendReadOnlyMember and
      /// handed out through AddReadOnlyProperties.
      /// </summary>
      private readonly Dictionary<IGuiEditable, ICollection<IMemberInfo>> readOnlyMembers = new Dictionary<IGuiEditable, ICollection<IMemberInfo>>();
      private readonly ContainerControl mainControl;
      private readonly IEnumerable<IInputControlInfo> controlInfos;
      /// <summary>
      /// Required controls mapped to their settings; the required-field checks read the Text of
      /// these keys.
      /// </summary>
      private readonly IDictionary<Control, IInputControlInfo> requiredControls = new Dictionary<Control, IInputControlInfo>();
      private readonly IGuiEditable rootEntity;
      private readonly Color mandatoryFieldColor;
      /// <summary>
      /// Starts empty so that Dispose before Execute unregisters nothing.
      /// </summary>
      private IEnumerable<IGuiEditable> allEntities = Enumerable.Empty<IGuiEditable>();

      /// <summary>
      /// Erzeugt eine Instanz des <see cref="InputControlManipulator"/>.
      /// </summary>
      /// <param name="entity">
      /// Die zuverwendende Entität.
      /// </param>
      /// <param name="mainControl">
      /// Das Main-Control.
      /// </param>
      /// <param name="controlInfoItems">
      /// Die Liste der Controls-Beschriebungen
      /// </param>
      /// <param name="mandatoryFieldColor">
      /// Die Farbe mit der kontrolle zu kennzeichnen, die ausgefüllt sein müssen.
      /// </param>
      /// <exception cref="ArgumentNullException">
      /// <paramref name="entity"/> is <c>Null</c>.
      /// 
      /// Or
      /// 
      /// <paramref name="mainControl"/> is <c>Null</c>.
      /// 
      /// Or
      /// 
      /// <paramref name="controlInfoItems"/> is <c>Null</c>.
      /// </exception>
      public InputControlManipulator(
         IGuiEditable entity,
         ContainerControl mainControl,
         IEnumerable<IInputControlInfo> controlInfoItems,
         Color mandatoryFieldColor)
      {
         rootEntity = entity ?? throw new ArgumentNullException(nameof(entity));
         this.mainControl = mainControl ?? throw new ArgumentNullException(nameof(mainControl));
         controlInfos = controlInfoItems ?? throw new ArgumentNullException(nameof(controlInfoItems));
         this.mandatoryFieldColor = mandatoryFieldColor;
      }

      /// <summary>
      /// Führt die Konfiguration aus.
      /// </summary>
      public void Execute()
      {
         allEntities = GetAllEditableEntities(rootEntity);
         IDictionary<IGuiEditable, IDictionary<string, IMemberInfo>> allMembers = CreateAllMembers();

         // The finder runs with the writable-only filter off. FieldName must match the
         // path-qualified key, such as "ucAddress.txtStreet" for an editor inside a nested user
         // control; infos that match no control are ignored.
         IDictionary<string, Control> allControls = new ControlFinder(mainControl).Execute();
         foreach (IInputControlInfo controlInfo in controlInfos)
         {
            if (allControls.TryGetValue(controlInfo.FieldName, out Control control))
            {
               ApplyConfiguration(controlInfo, control);

               if (!controlInfo.IsEditable)
               {
                  AppendReadOnlyMember(allMembers, control);
               }

               if (controlInfo.IsRequired)
               {
                  // The indexer replaces the entry if the same control is required twice, which
                  // happens when Execute runs more than once.
                  requiredControls[control] = controlInfo;
               }
            }
         }

         foreach (var entity in allEntities)
         {
            ReadOnlyControllerManager.RegisterInstanceController(entity, this);
         }
      }

      private IDictionary<IGuiEditable, IDictionary<string, IMemberInfo>> CreateAllMembers()
      {
         // ToDictionary on MemberName throws ArgumentException if an entity reports two members
         // with the same name.
         return allEntities
            .ToDictionary(
            entity => entity,
            entity => (IDictionary<string, IMemberInfo>)entity.GetAllMembers().ToDictionary(member => member.MemberName));
      }

      private static ICollection<IGuiEditable> GetAllEditableEntities(IGuiEditable entity)
      {
         var entities = new HashSet<IGuiEditable>();
         AddEditableEntities(entities, entity);
         return entities;
      }
      private static void AddEditableEntities(HashSet<IGuiEditable> entities, IGuiEditable entity)
      {
         // Recursion stops at null references, read-only entities and entities already in the set;
         // the last check keeps cyclic references from looping forever.
         if (entity == null || entity.IsReadOnly || !entities.Add(entity))
         {
            return;
         }

         foreach (IReferenceInfo member in entity.GetAllMembers().OfType<IReferenceInfo>())
         {
            if (member.IsReadOnly)
            {
               continue;
            }

            // Following reference members requires the entity to implement IBusinessEntity;
            // otherwise the cast throws InvalidCastException.
            var businessEntity = (IBusinessEntity)entity;
            if (member.IsSingle)
            {
               AddEditableEntities(entities, member.GetValue(businessEntity));
            }
            else
            {
               // A null list counts as having no children, and list items that are not
               // IGuiEditable are skipped.
               var list = member.GetList(businessEntity);
               if (list != null)
               {
                  foreach (var child in list.OfType<IGuiEditable>())
                  {
                     AddEditableEntities(entities, child);
                  }
               }
            }
         }
      }

      private void AppendReadOnlyMember(IDictionary<IGuiEditable, IDictionary<string, IMemberInfo>> allMembers, Control control)
      {
         // Only bindings whose DataSource is a BindingSource with an IGuiEditable Current are
         // used, with Current read when Execute runs. A control bound as "Name" to a gathered
         // customer entity adds that entity's Name member, while entities outside allEntities,
         // such as read-only ones, are ignored.
         foreach (var binding in control.DataBindings.OfType<Binding>())
         {
            BindingSource bindingSource = binding.DataSource as BindingSource;
            if (!(bindingSource is null))
            {
               IGuiEditable entity = bindingSource.Current as IGuiEditable;
               if (!(entity is null))
               {
                  if (allMembers.TryGetValue(entity, out IDictionary<string, IMemberInfo> members))
                  {
                     if (members.TryGetValue(binding.BindingMemberInfo.BindingMember, out IMemberInfo member))
                     {
                        if (!readOnlyMembers.TryGetValue(entity, out var memberInfos))
                        {
                           // A HashSet keeps a member from being listed twice when several
                           // controls bind to it.
                           memberInfos = new HashSet<IMemberInfo>();
                           readOnlyMembers.Add(entity, memberInfos);
                        }

                        memberInfos.Add(member);
                     }
                  }
               }
            }
         }
      }

      private void ApplyConfiguration(IInputControlInfo controlInfo, Control control)
      {
         control.TabIndex = (int)controlInfo.TabOrder;
         // Non-required controls get Color.Empty, which replaces a mandatory colour set by an
         // earlier run.
         control.BackColor = controlInfo.IsRequired ? mandatoryFieldColor : Color.Empty;

         // Example: TabOrder 3 with IsEditable gives TabIndex 3 and TabStop true, while TabOrder 0
         // gives TabStop false even for an editable control.
         bool isEnabled = controlInfo.IsEditable && controlInfo.TabOrder > 0;
         // The BaseEdit branch assigns through the editor's static type, so a TabStop member
         // declared on BaseEdit is used instead of the one on Control.
         if (control is BaseEdit baseEdit)
         {
            baseEdit.TabStop = isEnabled;
         }
         else
         {
            control.TabStop = isEnabled;
         }
      }

      /// <summary>
      /// Liefert einen Value ob alle erforderlichen Felder gefüllt sind.
      /// </summary>
      public bool AreAllRequiredFieldsFilled => requiredControls.All(entry => !entry.Key.Text.IsNullOrEmpty());

      /// <summary>
      /// Liefert eine Liste der Input-Control-Felder die Pflichtfelder sind und deren Inhalt fehlt.
      /// </summary>
      /// <returns>
      /// Liefert die nicht ausgefüllte Liste.
      /// </returns>
      public IList<IInputControlInfo> GetMissingInputControls()
      {
         // A control counts as missing when its Text is null or empty; Distinct collapses entries
         // that share one info object.
         return requiredControls.Where(entry => entry.Key.Text.IsNullOrEmpty())
             .Select(entry => entry.Value).Distinct().ToList();
      }

      /// <summary>
      /// Reset die Werte im Read-Only Modus.
      /// </summary>
      public void ResetReadOnlyMembers()
      {
         foreach (var item in readOnlyMembers)
         {
            // Only field members are reset. Each gets its DefaultValue converted by ToMember,
            // while a null default is written as null without conversion.
            foreach (var member in item.Value.OfType<IFieldInfo>())
            {
               var value = member.DefaultValue;
               if (value != null)
               {
                  value = member.ToMember(value);
               }

               member.SetValue((IBusinessEntity)item.Key, value);
            }
         }
      }

      /// <summary>
      /// Freistellen der Resourcen.
      /// </summary>
      public void Dispose()
      {
         // Unregisters from the entities gathered by the latest Execute.
         foreach (var entity in allEntities)
         {
            ReadOnlyControllerManager.UnregisterInstanceController(entity, this);
         }
      }

      void IReadOnlyController.AddReadOnlyProperties(IGuiEditable entity, ICollection<IMemberInfo> properties)
      {
         // Adds the members recorded for the entity to the caller's collection; entities without
         // entries leave it unchanged.
         if (readOnlyMembers.TryGetValue(entity, out ICollection<IMemberInfo> items))
         {
            ListExtensions.Add(properties, items);
         }
      }

      /// <summary>
      /// This controller never marks a whole entity read-only, only single members through
      /// AddReadOnlyProperties.
      /// </summary>
      bool IReadOnlyController.IsReadOnly(IGuiEditable entity) => false;
   }
}
