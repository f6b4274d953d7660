/*
 * Lets designer-placed components name a command and binds each of them to the matching command of
 * the view model's provider. A component's command name is stored in one map; the command it is
 * currently attached to is stored in another. Setting ViewModel or CommandProviderName, or a
 * RealViewModelChanged event from the view model, runs Rebind. Rebind detaches every named
 * component and looks its name up again in the provider the view model returns at that moment. A
 * name with no matching command stays stored but unbound, so a later Rebind can still attach it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jaltalia.Windows.Forms.Design;

namespace Jaltalia.Windows.Forms.Commands
{
   /// <summary>
   /// Verbindet Controls eines UserControls über den Command-Namen mit den Commands eines <see cref="CommandProvider"/>
   /// des (ggf. erst zur Laufzeit bekannten) ViewModels.
   /// </summary>
   [ToolboxItem(true)]
   [ProvideProperty("Command", typeof(Component))]
   public sealed class CommandProviderProxy : Component, IExtenderProvider
   {
      /// <summary>
      /// Holds every name set through SetCommand, even when no command matches it, so a later
      /// Rebind can bind it.
      /// </summary>
      private readonly Dictionary<Component, string> commandNames = new Dictionary<Component, string>();
      /// <summary>
      /// Holds only the components that were actually added as targets, so Unbind removes exactly
      /// those.
      /// </summary>
      private readonly Dictionary<Component, IJaltaliaCommand> boundCommands = new Dictionary<Component, IJaltaliaCommand>();
      private IViewModel viewModel;
      private string commandProviderName;

      public CommandProviderProxy()
      {
      }

      public CommandProviderProxy(IContainer container) : this()
      {
         container?.Add(this);
      }

      [DefaultValue(null)]
      public IViewModel ViewModel
      {
         get => viewModel;
         set
         {
            // Returning on the same instance keeps RealViewModelChanged from being subscribed
            // twice.
            if (ReferenceEquals(viewModel, value))
               return;
            if (viewModel != null)
               viewModel.RealViewModelChanged -= ViewModel_RealViewModelChanged;
            viewModel = value;
            if (viewModel != null)
               viewModel.RealViewModelChanged += ViewModel_RealViewModelChanged;
            Rebind();
         }
      }

      /// <summary>Name des <see cref="CommandProvider"/>-Feldes im ViewModel.</summary>
      [DefaultValue(null)]
      [TypeConverter(typeof(ViewModelCommandProviderNameTypeConverter))]
      public string CommandProviderName
      {
         get => commandProviderName;
         set
         {
            commandProviderName = value;
            Rebind();
         }
      }

      /// <summary>
      /// Yields null when there is no real view model behind the view model or no provider name is
      /// set; Bind then attaches nothing.
      /// </summary>
      private CommandProvider CommandProvider =>
         viewModel?.RealViewModel == null || string.IsNullOrEmpty(commandProviderName) ? null : viewModel.GetCommandProviderByName(commandProviderName);

      /// <summary>Die Namen der Commands des verbundenen CommandProviders.</summary>
      public IEnumerable<string> GetCommandNames() => CommandProvider?.Commands.Select(command => command.Name) ?? Enumerable.Empty<string>();

      /// <summary>
      /// Proxies are excluded, so no proxy offers the Command property to itself or to another
      /// proxy.
      /// </summary>
      bool IExtenderProvider.CanExtend(object extendee) => extendee is Component && !(extendee is CommandProviderProxy);

      [DefaultValue(null)]
      [TypeConverter(typeof(ProxyCommandConverter))]
      [Description("Name des Commands, das an diese Komponente gebunden wird")]
      public string GetCommand(Component component) => commandNames.TryGetValue(component, out string name) ? name : null;

      public void SetCommand(Component component, string commandName)
      {
         // Detaching first means a renamed or cleared command never leaves the component as a
         // target of its old command.
         Unbind(component);
         if (string.IsNullOrEmpty(commandName))
            commandNames.Remove(component);
         else
         {
            commandNames[component] = commandName;
            Bind(component, commandName);
         }
      }

      private void ViewModel_RealViewModelChanged(object sender, EventArgs e) => Rebind();

      private void Rebind()
      {
         // Each stored pair is detached from its old command and looked up again by the same name
         // in the current provider.
         foreach (KeyValuePair<Component, string> pair in commandNames.ToList())
         {
            Unbind(pair.Key);
            Bind(pair.Key, pair.Value);
         }
      }

      private void Bind(Component component, string commandName)
      {
         // Takes the first command whose Name equals the stored name exactly, using case-sensitive
         // ordinal string equality.
         IJaltaliaCommand command = CommandProvider?.Commands.FirstOrDefault(candidate => candidate.Name == commandName);
         if (command == null)
            return;
         command.AddTarget(component);
         boundCommands[component] = command;
      }

      private void Unbind(Component component)
      {
         if (boundCommands.TryGetValue(component, out IJaltaliaCommand command))
         {
            command.RemoveTarget(component);
            boundCommands.Remove(component);
         }
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            // The keys are copied because Unbind removes entries from boundCommands during the
            // loop.
            foreach (Component component in boundCommands.Keys.ToList())
               Unbind(component);
            // Setting null unsubscribes from RealViewModelChanged; the Rebind that follows finds
            // no provider and binds nothing.
            ViewModel = null;
         }
         base.Dispose(disposing);
      }
   }
}
