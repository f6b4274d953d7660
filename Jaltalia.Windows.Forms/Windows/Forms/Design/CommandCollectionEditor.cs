using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using Jaltalia.Diagnostics;
using Jaltalia.Reflection;
using Jaltalia.Windows.Forms.Commands;
using System.Windows.Forms;
using Command = Jaltalia.Windows.Forms.Commands.Command;

namespace Jaltalia.Windows.Forms.Design
{
    /// <summary>
    /// Provides a user interface for editing the command collection.
    /// </summary>
    public sealed class CommandCollectionEditor : CollectionEditor
    {
        /// <summary>
        /// Command types in this assembly are scanned once and cached for the lifetime of the
        /// designer process.
        /// </summary>
        private static readonly Lazy<List<Type>> knownCommandTypes = new Lazy<List<Type>>(CreateKnownCommandTypes);
        private IServiceProvider serviceProvider;

        /// <summary>
        /// These are private field names inside the framework's CollectionForm. They are read by
        /// reflection and must match the framework's names exactly.
        /// </summary>
        private const string addDownMenuFieldName = "addDownMenu";
        private const string listboxFieldName = "listbox";

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandCollectionEditor"/> class.
        /// </summary>
        public CommandCollectionEditor() : base(typeof(CommandCollection))
        {
        }

        /// <summary>
        /// Edits the specified <paramref name="value" /> value using the editor style provide by the <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle" /> method.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that can be used to gain additional context
        /// information.</param>
        /// <param name="provider">An <see cref="T:System.IServiceProvider" /> that this editor can use to obtain services.</param>
        /// <param name="value">The object to edit.</param>
        /// <returns>
        /// The new value of the object. If the value of the object has not changed, this can be the same object as was passed to the <paramref name="value" /> parameter.
        /// </returns>
        /// <inheritdoc />
        public sealed override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The provider is kept for the Reload menu item, which needs the type discovery
            // service after the dialog has opened.
            serviceProvider = provider ?? throw new ArgumentNullException(nameof(provider));
            return base.EditValue(context, provider, value);
        }

        private static Type[] CreateAllCommandTypes(IServiceProvider provider)
        {
            var commandTypes = new List<Type>();
            var discoveryService = provider.TryGetTypeDiscoveryService();
            commandTypes.AddRange(knownCommandTypes.Value);
            if (discoveryService != null)
            {
                // Types from the discovery service are added only if they are not already known,
                // so the menu has no duplicates.
                foreach (Type type in discoveryService.GetTypes(typeof(object), true))
                    if (IsCommandType(type) && !commandTypes.Contains(type))
                        commandTypes.Add(type);
            }
            commandTypes.Sort(CommandComparer.Default);
            return commandTypes.ToArray();
        }

        private static List<Type> CreateKnownCommandTypes()
        {
            List<Type> commandTypes;
            try
            {
                commandTypes = typeof(Command).Assembly.GetTypes().Where(IsCommandType).ToList();
            }
            catch (System.Reflection.ReflectionTypeLoadException exception)
            {
                JaltaliaLog<CommandCollectionEditor>.Log.Warn(exception);
                // When some types fail to load, those that did load are kept; the ones that failed
                // appear as nulls and are filtered out.
                commandTypes = exception.Types.Where(IsCommandType).WhereNotNull().ToList();
            }
            commandTypes.Sort(CommandComparer.Default);
            return commandTypes;
        }

        private static bool IsCommandType(Type type)
        {
            // A parameterless constructor is required, because both the editor and the menu-image
            // code create command types through Activator.CreateInstance.
            return type != null &&
                typeof(IJaltaliaCommand).IsAssignableFrom(type) &&
                !type.IsAbstract &&
                type.GetConstructor(Type.EmptyTypes) != null;
        }

        /// <summary>
        /// Creates the data types that this collection editor can contain.
        /// </summary>
        /// <returns>An array of data types that this collection can contain.</returns>
        protected sealed override Type[] CreateNewItemTypes() => knownCommandTypes.Value.ToArray();

        /// <summary>
        /// Gets the data type of the collection items.
        /// </summary>
        /// <returns>A <see cref="T:System.Type" /> indicating the type of the collection items.</returns>
        protected sealed override Type CreateCollectionItemType()
        {
            return typeof(CommandBase);
        }

        /// <summary>
        /// Creates a new form to display and edit the current collection.
        /// </summary>
        /// <returns>A <see cref="T:System.ComponentModel.Design.CollectionEditor.CollectionForm" />  to provide as the user interface for editing the collection.</returns>
        protected sealed override CollectionForm CreateCollectionForm()
        {
            var form = base.CreateCollectionForm();
            form.MaximizeBox = true;

            var menu = form.GetFieldValue<ContextMenuStrip>(addDownMenuFieldName);
            if (menu != null)
            {
                AddImagesToMenuItems(menu, knownCommandTypes.Value);
                menu.Items.Add(new ToolStripMenuItem(CommandResources.Reload, null, (sender, args) => ReloadMissingTypes(form, menu)));
            }

            // Enlarge the collection editor dialog.
            form.Size = new Size((int)(form.Width * 1.5), (int)(form.Height * 1.5));
            // This assumes the listbox field exists; if it does not, this throws a null-reference
            // exception.
            var control = form.GetFieldValue<Control>(listboxFieldName);
            control.Width = (int)(control.Width * 1.5);

            return form;
        }

        private void ReloadMissingTypes(Form form, ContextMenuStrip menu)
        {
            // The menu is cleared first because AddImagesToMenuItemsCore creates an item only when
            // no item with the type's name exists.
            menu.Items.Clear();
            AddMenuItems(form, menu, CreateAllCommandTypes(serviceProvider));
        }

        private static void AddImagesToMenuItems(ContextMenuStrip menu, IList<Type> commandTypes)
        {
            AddImagesToMenuItemsCore(menu, commandTypes, null);
        }

        private static void AddMenuItems(Form form, ContextMenuStrip menu, IList<Type> commandTypes)
        {
            // AddDownMenu_click and the nested TypeMenuItem type are framework internals, reached
            // by reflection to build menu items that the dialog can handle.
            var methodInfo = form.GetType().GetMethod("AddDownMenu_click",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod);
            EventHandler handler = JaltaliaAssert.IsNotNull(methodInfo, nameof(methodInfo)).CreateDelegate<Action<object, EventArgs>>(form).Invoke;
            var menuItemType = form.GetType().Assembly.GetType(form.GetType().FullName + "+TypeMenuItem", true);

            AddImagesToMenuItemsCore(menu, commandTypes, (commandType, menuItem) =>
            {
                menuItem = (ToolStripMenuItem)Activator.CreateInstance(menuItemType, commandType, handler);
                menu.Items.Add(menuItem);

                return menuItem;
            });
        }

        private static void AddImagesToMenuItemsCore(ContextMenuStrip menu, IList<Type> commandTypes, Func<Type, ToolStripMenuItem, ToolStripMenuItem> reviseMenuItem)
        {
            foreach (var commandType in commandTypes)
            {
                // Items are matched by their text against the type's short name, so two command
                // types with the same name in different namespaces share one item.
                var menuItem = menu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(item => item.Text == commandType.Name);
                if (menuItem == null && reviseMenuItem != null)
                    menuItem = reviseMenuItem(commandType, menuItem);
                if (menuItem != null)
                {
                    // A throwaway instance is created for each type only to read its default
                    // image.
                    var command = (IJaltaliaCommand)Activator.CreateInstance(commandType);
                    menuItem.Image = command.DefaultImage;
                }
            }
        }

        /// <summary>
        /// Creates a new form of the specified type.
        /// </summary>
        /// <param name="itemType">The type of item to create.</param>
        /// <returns>The added object or objects.</returns>
        protected override object CreateInstance(Type itemType)
        {
            var command = base.CreateInstance(itemType);
            // Newly added commands get their domain-specific defaults, which base creation alone
            // does not set.
            if (command is IJaltaliaCommand kCommand)
                kCommand.InitializeDomainSpecificProperties();
            return command;
        }
    }

    internal sealed class CommandComparer : IComparer<IJaltaliaCommand>, IComparer<Type>, System.Collections.IComparer
    {
        private CommandComparer()
        {
        }

        internal static CommandComparer Default { get; } = new CommandComparer();

        private static string GetCommandName(IJaltaliaCommand command)
        {
            // The designer site name is preferred, so components are sorted by the name shown on
            // screen.
            return (command as Component)?.Site?.Name ?? command.GetType().Name;
        }

        public int Compare(IJaltaliaCommand x, IJaltaliaCommand y)
        {
            // Null sorts before everything else.
            if (x == y)
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            return StringComparer.OrdinalIgnoreCase.Compare(GetCommandName(x), GetCommandName(y));
        }

        public int Compare(Type x, Type y)
        {
            if (x == y)
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;
            // The plain Command type always sorts first; other types sort by name, ignoring case.
            if (x == typeof(Command))
                return -1;
            if (y == typeof(Command))
                return 1;

            return StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name);
        }

        int System.Collections.IComparer.Compare(object x, object y)
        {
            if (x == y)
                return 0;

            var xCommand= x as IJaltaliaCommand;
            var yCommand= y as IJaltaliaCommand;
            // If either argument is a command, both are compared as commands, and a non-command
            // argument counts as null.
            if (xCommand != null || yCommand != null)
                return Compare(xCommand, yCommand);

            var xType = x as Type;
            var yType = y as Type;
            if (xType != null || yType != null)
                return Compare(xType, yType);

            throw new ArgumentException(FormErrors.CommandComparerWrongType);
        }
    }
}
