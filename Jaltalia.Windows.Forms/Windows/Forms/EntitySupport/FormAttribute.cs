using System;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    /// <summary>
    /// Represents a decoration of form classes.
    /// </summary>
    /// <remarks>
    /// This attribute is used to create mappings between types/layout and form types.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class FormAttribute : Attribute
    {
        /// <summary>
        /// Gets the type of an object to be edited.
        /// </summary>
        /// <value>The type of an object to be edited.</value>
        public Type ObjectType { get; }

        /// <summary>
        /// Gets the layout of the <see cref="ObjectType"/>.
        /// </summary>
        /// <value>The layout of the <see cref="ObjectType"/>.</value>
        /// <remarks>
        /// <para>
        /// A <see langword="null"/> or empty <see cref="Layout"/> indicates the default form to edit an object of type <see cref="ObjectType"/>.
        /// </para>
        /// <para>
        /// A non-null, non-empty <see cref="Layout"/> indicates the edit form for a specific layout of  <see cref="ObjectType"/>.
        /// </para>
        /// </remarks>
        public string Layout { get; }

        /// <summary>
        /// Gets the options, how to treat the returned form instance.
        /// </summary>
        /// <value>The options, how to treat the returned form instance.</value>
        public FormOptions Options { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormAttribute"/> class.
        /// </summary>
        /// <param name="objectType">The type of an object to be edited.</param>
        /// <param name="layout">The layout to be used for editing an object of <paramref name="objectType"/>.</param>
        /// <param name="options">The options, how to treat the returned form instance.</param>
        /// <exception cref="ArgumentNullException"><paramref name="objectType"/> was <see langword="null"/>.</exception>
        public FormAttribute(Type objectType, string? layout = null, FormOptions options = FormOptions.None)
        {
            // Layout and options are stored as given; a null or empty layout marks the default
            // form for the type.
            ObjectType = objectType ?? throw new ArgumentNullException(nameof(objectType));
            Layout = layout;
            Options = options;
        }
    }
}
