/*
 * Holds a form's saved bounds and window state plus a dictionary of extra values, all marked for
 * data-contract serialization. The dictionary is the serialized field, and UserDefinedProperties
 * wraps it in a PropertyBag that is built once on first access. IsValid accepts the stored size
 * only if it meets the system minimum window size and the rectangle lies in the visible range.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Jaltalia.Collections.Generic;
using Jaltalia.Windows.Forms.Diagnostics;

namespace Jaltalia.ComponentModel.Internal
{
    [KnownType(typeof(PropertyBag))]
    [DataContract(Namespace = "http://jaltalia.com/ComponentModel")]
    internal sealed class UserSettings
    {
        private PropertyBag properties;

        [DataMember(Name = nameof(UserDefinedProperties), EmitDefaultValue = false)]
        private Dictionary<string, object> userDefinedProperties;

        internal PropertyBag UserDefinedProperties
        {
            get
            {
                if (properties != null)
                    return properties;

                // A deserialized instance with no saved values keeps this field null, because
                // default values are not emitted and no initializer runs, so an empty dictionary
                // is created here.
                if (userDefinedProperties == null)
                    userDefinedProperties = new Dictionary<string, object>();

                return properties = new PropertyBag(userDefinedProperties);
            }
        }

        /// <summary>
        /// Normal is the default value 0, so it is left out when written and comes back as Normal
        /// when read.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] internal FormWindowState WindowsState { get; set; }

        [DataMember(EmitDefaultValue = false)] internal int Left { get; set; }

        [DataMember(EmitDefaultValue = false)] internal int Top { get; set; }

        [DataMember(EmitDefaultValue = false)] internal int Width { get; set; }

        [DataMember(EmitDefaultValue = false)] internal int Height { get; set; }

        internal bool IsValid
        {
            get
            {
                // A stored size of 0 by 0 always fails this check, because the system minimum size
                // is positive.
                if (Width < SystemInformation.MinimumWindowSize.Width || Height < SystemInformation.MinimumWindowSize.Height)
                    return false;

                return FormsEnvironmentHelper.IsInVisibleRange(AsRectangle);
            }
        }

        private System.Drawing.Rectangle AsRectangle => new System.Drawing.Rectangle(Left, Top, Width, Height);

        public override string ToString() => $"{nameof(UserSettings)}{{ {nameof(Left)}={Left}, {nameof(Top)}={Top}, {nameof(Width)}={Width}, {nameof(Height)}={Height} }}";
    }
}
