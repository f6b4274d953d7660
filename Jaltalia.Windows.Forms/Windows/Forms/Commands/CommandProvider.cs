/*
 * Connects a view model's commands to its form at run time. Setting ViewModel subscribes to the
 * view model's container-load event, outside design mode only. When that event fires, each command
 * is told the container has loaded. The owning form also gets KeyPreview and a KeyDown handler
 * that offers the key to the commands until one accepts it, and then all commands get a forced
 * update. EndInit adds an idle handler for unforced updates, and Dispose removes the idle and key
 * handlers and releases the view model.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using Jaltalia.Diagnostics;

namespace Jaltalia.Windows.Forms.Commands
{
   /// <summary>
   /// Hält die Commands eines <see cref="ViewModelBase"/>: meldet ihnen das Laden des ContainerControls, leitet
   /// Tastenkürzel an sie weiter, aktualisiert sie im Leerlauf und bündelt ihre Ausführungs-Ereignisse.
   /// </summary>
   [ToolboxItem(true)]
   public class CommandProvider : Component, ISupportInitialize
   {
      /// <summary>
      /// Backing field; the setter keeps exactly one load subscription on the current view model.
      /// </summary>
      private ViewModelBase viewModel;
      /// <summary>
      /// The form KeyDown was attached to, kept so Dispose detaches from that form even if
      /// OwnerForm later changes.
      /// </summary>
      private Form keyForm;

      public CommandProvider() : this(null)
      {
      }

      /// <summary>
      /// A given container takes ownership and disposes the provider together with its other
      /// components.
      /// </summary>
      public CommandProvider(IContainer container)
      {
         container?.Add(this);
         Commands = new CommandCollection(this);
      }

      /// <summary>Darstellung der SuperToolTips aller Commands.</summary>
      public static SuperToolTipOptions SuperToolTipOptions { get; set; } = SuperToolTipOptions.Default;

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      [Description("Die Commands dieses CommandProviders")]
      public CommandCollection Commands { get; }

      [DefaultValue(null)]
      public ViewModelBase ViewModel
      {
         get => viewModel;
         set
         {
            // Assigning the same instance again returns early, which avoids a second subscription.
            if (ReferenceEquals(viewModel, value))
               return;
            // The old view model is unsubscribed first, so it no longer triggers this provider.
            if (viewModel != null)
               viewModel.ContainerControlLoad -= ViewModel_ContainerControlLoad;
            viewModel = value;
            // In design mode nothing is subscribed, so commands are never loaded or bound to keys.
            if (viewModel != null && EnvironmentHelper.IsRuntimeMode)
               viewModel.ContainerControlLoad += ViewModel_ContainerControlLoad;
         }
      }

      /// <summary>Das Formular, das das ContainerControl des ViewModels enthält.</summary>
      [Browsable(false)]
      public Form OwnerForm => viewModel?.ContainerControl as Form ?? viewModel?.ContainerControl?.FindForm();

      /// <summary>
      /// Starts as true, so a provider used without BeginInit updates normally; it is false only
      /// between BeginInit and EndInit.
      /// </summary>
      [Browsable(false)]
      public bool IsInitialized { get; private set; } = true;

      [Description("Wird vor dem Ausführen eines Commands ausgelöst")]
      public event CancelEventHandler Executing;

      [Description("Wird nach dem Ausführen eines Commands ausgelöst")]
      public event EventHandler<ExecuteEventArgs> Executed;

      [Description("Wird bei einem Fehler während der Ausführung eines Commands ausgelöst")]
      public event EventHandler<ErrorEventArgs> Error;

      /// <summary>
      /// The sender passed to handlers is the command, not the provider.
      /// </summary>
      internal void OnExecuting(IJaltaliaCommand command, CancelEventArgs e) => Executing?.Invoke(command, e);

      internal void OnExecuted(IJaltaliaCommand command, ExecuteEventArgs e) => Executed?.Invoke(command, e);

      internal void OnError(IJaltaliaCommand command, ErrorEventArgs e) => Error?.Invoke(command, e);

      /// <summary>Aktualisiert alle Commands (Enabled der gebundenen Controls).</summary>
      public void OnUpdate(bool force)
      {
         // A null view model does not stop updates; only initialization or a disposed view model
         // does.
         if (!IsInitialized || viewModel?.WasDisposed == true)
            return;
         // Iterates a snapshot, so changes to the collection during an update do not break the
         // loop.
         foreach (IJaltaliaCommand command in Commands.ToList())
            command.OnUpdate(force);
      }

      private void ViewModel_ContainerControlLoad(object sender, EventArgs e)
      {
         foreach (IJaltaliaCommand command in Commands.ToList())
            command.ContainerControlLoaded();

         // Stays null if the container control is not on a form, and then no keys are handled.
         keyForm = OwnerForm;
         if (keyForm != null)
         {
            // KeyPreview makes the form receive keys before the focused control does.
            keyForm.KeyPreview = true;
            keyForm.KeyDown += Form_KeyDown;
         }
         OnUpdate(true);
      }

      private void Form_KeyDown(object sender, KeyEventArgs e)
      {
         if (e.Handled || e.KeyData == Keys.None)
            return;
         // Any stops at the first command that accepts the key, so collection order sets priority.
         // Suppressing the key press keeps it from reaching the control.
         if (Commands.ToList().Any(command => command.TryHandleKeyPressed(e.KeyData)))
         {
            e.Handled = true;
            e.SuppressKeyPress = true;
         }
      }

      private void Application_Idle(object sender, EventArgs e) => OnUpdate(false);

      public override ISite Site
      {
         get => base.Site;
         set
         {
            base.Site = value;
            // Only when sited in a designer without a view model: the designer's root component
            // becomes the view model, and a root that is not a ViewModelBase throws.
            if (viewModel == null && value?.GetService(typeof(IDesignerHost)) is IDesignerHost host)
            {
               ViewModel = host.RootComponent as ViewModelBase;
               if (ViewModel == null)
                  throw new NotSupportedException(FormErrors.CommandProviderOnlySupportsViewModel);
            }
         }
      }

      public void BeginInit() => IsInitialized = false;

      public void EndInit()
      {
         IsInitialized = true;
         if (EnvironmentHelper.IsRuntimeMode)
         {
            // Removing before adding leaves a single subscription even if EndInit runs more than
            // once.
            Application.Idle -= Application_Idle;
            Application.Idle += Application_Idle;
            foreach (IJaltaliaCommand command in Commands.ToList())
               command.UpdateTargetImages();
         }
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            Application.Idle -= Application_Idle;
            if (keyForm != null)
               keyForm.KeyDown -= Form_KeyDown;
            keyForm = null;
            // Goes through the setter, which also unsubscribes from the view model's load event.
            ViewModel = null;
         }
         base.Dispose(disposing);
      }
   }
}
