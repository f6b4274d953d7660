namespace Jaltalia.Gui.Internal
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using Jaltalia;
    using Jaltalia.Internal;

    /// <summary>
    /// Creates instances of readonly triggers.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class ReadOnlyTriggerFactory
    {
        /// <summary>
        /// One shared instance is returned for every unsupported source, so disposing it has no
        /// effect on others.
        /// </summary>
        private static readonly IReadOnlyTrigger readonlyTriggerDefault = new ReadOnlyTriggerDefault();

        private static Func<IBindingSource, ICollection<IControlInfo>, IReadOnlyTrigger> triggerFactory = DefaultFactory;

        /// <summary>
        /// Creates an instance of the configured <see cref="IReadOnlyTrigger"/> class.
        /// </summary>
        /// <param name="bindingSource">The binding source to work with.</param>
        /// <param name="controlInformation">The controls to operate on.</param>
        /// <returns>The instance created.</returns>
        public static IReadOnlyTrigger CreateReadOnlyTrigger(IBindingSource bindingSource, ICollection<IControlInfo> controlInformation)
        {
            if (bindingSource == null)
                throw new ArgumentNullException(nameof(bindingSource));

            // Supported when the current item is editable, or when the list's item type is
            // editable even if the list is empty.
            if (SupportsGuiEditable(bindingSource))
                return triggerFactory(bindingSource, controlInformation);

            // Unsupported sources never reach the configured factory.
            return readonlyTriggerDefault;
        }

        private static bool SupportsGuiEditable(IBindingSource bindingSource)
        {
            return bindingSource.Current is IGuiEditable || SupportsGuiEditable(bindingSource.ListItemType);
        }

        private static bool SupportsGuiEditable(Type type)
        {
            return type != null && typeof(IGuiEditable).IsAssignableFrom(type);
        }

        private static IReadOnlyTrigger DefaultFactory(IBindingSource bindingSource, ICollection<IControlInfo> controlInfoItems)
        {
            return new ReadOnlyTrigger(bindingSource, controlInfoItems);
        }

        /// <summary>
        /// Initializes the factory with the given factory.
        /// </summary>
        /// <param name="factory">The factory delegate to use.</param>
        /// <exception cref="ArgumentNullException">One or more arguments are <c>null</c>s.</exception>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public static void Initialize(Func<IBindingSource, ICollection<IControlInfo>, IReadOnlyTrigger> factory)
        {
            // Replaces the factory for all later calls process-wide; Cleanup restores the default.
            triggerFactory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        /// <summary>
        /// Cleans the factory by recreating the default factory settings.
        /// </summary>
        public static void Cleanup()
        {
            triggerFactory = DefaultFactory;
        }
    }
}
