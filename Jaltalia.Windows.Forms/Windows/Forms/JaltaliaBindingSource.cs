/*
 * A BindingSource subclass that passes its lifecycle on to a ControlManipulator, which is built
 * with a factory that wraps each binding in a PropertyBindingInterceptor. Setting ContainerControl
 * subscribes to the Form or UserControl Load event, and the handler notifies the manipulator and
 * then unsubscribes itself. Data source and current changes reach the manipulator after the base
 * class has handled them, but data source changes skip it in design mode. When the component is
 * sited in a designer, the container is taken from the root component. Data errors raised while a
 * list change notification is running, and IndexOutOfRangeException errors, are not rethrown.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Jaltalia.Diagnostics;
using Jaltalia.Gui;
using Jaltalia.Internal;
using Jaltalia.PersistenceFramework;
using Jaltalia.Windows.Forms.Internal;
using Jaltalia.Windows.Forms.Interfaces;

namespace Jaltalia.Windows.Forms
{
   /// <summary>
   /// Erweiterung überschreibt die Standart <see cref="BindingSource"/>, 
   /// ansonsten keinerlei Unterschied. <see cref="IBindingSource"/>
   /// </summary>
   [ToolboxItem(true)]
   [ToolboxBitmap(typeof(FormMessages), "Design.JaltaliaBindingSource.bmp")]
   public sealed class JaltaliaBindingSource : JaltaliaBindingSourceBase, IBindingSource
   {
      private readonly ControlManipulator controlManipulator;
      /// <summary>
      /// Held in a static field so that every instance passes the same delegate.
      /// </summary>
      private static readonly Func<IBindingInfo, IBindingInterceptor> createInterceptor = CreateInterceptor;
      private ContainerControl containerControl;

      /// <summary>
      /// Erzeugt eine Instanz des <see cref="JaltaliaBindingSource"/> 
      /// </summary>
      public JaltaliaBindingSource()
          : this(null)
      {
      }

      /// <summary>
      /// OnListChanged enters it around the base call, and ShouldThrowDataError suppresses errors
      /// while it reports IsBusy.
      /// </summary>
      private readonly ReentrancyMonitor listChangedMonitor = new ReentrancyMonitor();

      /// <summary>
      /// Soll das Control für die Key-Property fett dargestellt werden
      /// </summary>
      [DefaultValue(true)]
      [Description("Soll das Control für die Key-Property fett dargestellt werden")]
      public bool IsKeyBold { get; set; } = true;

      /// <summary>
      /// Erzeugt eine Instanz des <see cref="JaltaliaBindingSource"/> 
      /// </summary>
      /// <param name="container">Der <see cref="IContainer"/></param>
      public JaltaliaBindingSource(IContainer container)
          : base(container)
      {
         // The parameterless constructor chains here with a null container, so every instance has
         // a manipulator.
         controlManipulator = new ControlManipulator(this, createInterceptor);
      }

      /// <summary>
      /// Infos without a Binding get no interceptor and a null result.
      /// </summary>
      private static IBindingInterceptor CreateInterceptor(IBindingInfo info)
      {
         var binding = info.Binding;
         if (binding == null)
         {
            return null;
         }

         return new PropertyBindingInterceptor(binding);
      }

      bool IBindingSource.IsKeyEditable => false;

      /// <summary>
      /// Unsubscribing from the container held at load time makes the handler run once per
      /// subscription.
      /// </summary>
      internal void ContainerControl_Load(object sender, EventArgs e)
      {
         controlManipulator.ContainerControlLoaded();

         if (containerControl is Form form)
         {
            form.Load -= ContainerControl_Load;
         }
         else if (containerControl is UserControl userControl)
         {
            userControl.Load -= ContainerControl_Load;
         }
      }

      /// <summary>
      /// Deaktiviert nachträglich den Binding-Support.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public void DisableFieldBindingSupport()
      {
         // Calls after disposal are ignored instead of reaching a disposed manipulator.
         if (IsDisposed)
         {
            return;
         }

         controlManipulator.DisableFieldBindingSupport();
      }

      protected sealed override void HandleCurrentChanged()
      {
         base.HandleCurrentChanged();

         controlManipulator.CurrentChanged();
      }

      protected sealed override void OnDataSourceChanged(EventArgs e)
      {
         // After disposal even the base event is suppressed. In design mode the base event is
         // raised, but the designer check and the manipulator are skipped.
         if (IsDisposed)
         {
            return;
         }

         base.OnDataSourceChanged(e);

         if (EnvironmentHelper.IsDesignMode)
         {
            return;
         }

         CheckDesignerConfiguration();

         controlManipulator.DataSourceChanged();
      }

      protected override void OnListChanged(ListChangedEventArgs e)
      {
         using (listChangedMonitor.Enter())
         {
            base.OnListChanged(e);
         }
      }

      internal override bool ShouldThrowDataError(Exception e)
      {
         // An IndexOutOfRangeException is never rethrown. Any other error is rethrown only when
         // the base agrees and no list change notification is running.
         return base.ShouldThrowDataError(e) 
            && !listChangedMonitor.IsBusy
            && !(e is IndexOutOfRangeException);
      }

      protected override void Dispose(bool disposing)
      {
         // The IsDisposed check keeps the manipulator from being disposed twice; the base call
         // runs in all cases.
         if (disposing && !IsDisposed)
         {
            controlManipulator.Dispose();
         }

         base.Dispose(disposing);
      }

      /// <summary>
      /// Container-Controls für das Databinding
      /// </summary>
      [Browsable(false)]
      public ContainerControl ContainerControl
      {
         get
         {
            ThrowIfDisposed();

            return containerControl;
         }
         set
         {
            // Assigning the current value returns before the disposed check and without
            // subscribing again.
            if (containerControl == value)
            {
               return;
            }

            ThrowIfDisposed();

            containerControl = value;

            if (EnvironmentHelper.IsDesignMode)
            {
               return;
            }

            // Outside design mode, a null value or one that is neither a Form nor a UserControl
            // throws InvalidOperationException, after the field already holds it.
            if (containerControl is Form form)
            {
               form.Load += ContainerControl_Load;
            }
            else if (containerControl is UserControl userControl)
            {
               userControl.Load += ContainerControl_Load;
            }
            else
            {
               throw new InvalidOperationException(FormErrors.BindingSourceProxyOnlySupportsContainerControls);
            }
         }
      }

      object IBindingSource.ContainerControl => ContainerControl;

      public sealed override ISite Site
      {
         get { return base.Site; }
         set
         {
            // Reassigning the same site skips the container lookup.
            if (base.Site == value)
            {
               return;
            }

            base.Site = value;

            if (value != null)
            {
               // A null site, or one without a designer host, leaves ContainerControl untouched.
               if (value.GetService(typeof(IDesignerHost)) is IDesignerHost designerHost)
               {
                  // A root component that is not a ContainerControl yields null; the null check
                  // below allows that only for an IJaltaliaReport.
                  ContainerControl = designerHost.RootComponent as ContainerControl;
                  if (ContainerControl == null && !(designerHost.RootComponent is Jaltalia.Printing.IJaltaliaReport))
                  {
                     throw new NotSupportedException(FormErrors.BindingSourceProxyOnlySupportsContainerControls);
                  }
               }
            }
         }
      }

      string IBindingSource.MemberName => string.Empty;

      /// <summary>
      /// Yields a list only when List is itself a BindingSource; otherwise null.
      /// </summary>
      System.Collections.IList IBindingSource.RealList => (List as BindingSource)?.List;

      Type IBindingSource.ListItemType => ListBindingHelper.GetListItemType(DataSource, DataMember);

      object IBindingSource.DataSource => DataSource;

      string IBindingSource.DataMember => DataMember;

      System.Collections.IList IBindingSource.List => List;
   }
}
