using System;

namespace Jaltalia.Reflection
{
    /// <summary>
    /// An attribute that gives hints about the UIX presentation of relations.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EntityReferenceOptionAttribute : Attribute
    {
        /// <summary>
        /// Null means no separate hint was set, and the getter falls back to ControlText.
        /// </summary>
        private string hintText;

        /// <summary>
        /// Initialized a new instance of the attribute and sets <see cref="ControlText"/> and <see cref="Advanced"/>.
        /// </summary>
        /// <param name="controlText">Text to display in a comboboox for the value.</param>
        /// <param name="advanced"><see langword="true"/> if the value is an advanced option; otherwise <see langword="false"/>.</param>
        public EntityReferenceOptionAttribute(string controlText, bool advanced)
        {
            this.ControlText = controlText;
            this.Advanced = advanced;
        }

        /// <summary>
        /// Gets text to display in a combobox for the value.
        /// </summary>
        public string ControlText { get; }

        /// <summary>
        /// Gets <see langword="true"/> if the value is an advanced option; otherwise <see langword="false"/>.
        /// </summary>
        public bool Advanced { get; }

        /// <summary>
        /// Gets or sets text to display in a tooltip.
        /// </summary>
        public string HintText
        {
            // Setting HintText back to null restores the ControlText fallback.
            get { return this.hintText ?? this.ControlText; }
            set { this.hintText = value; }
        }
    }
}
