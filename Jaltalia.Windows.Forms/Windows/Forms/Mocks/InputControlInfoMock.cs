/*
 * Settable IInputControlInfo for tests; FieldName starts empty rather than null, and the flags and
 * tab order start at their defaults.
 */
using Jaltalia.Gui;
using JetBrains.Annotations;

namespace Jaltalia.Windows.Forms.Mocks
{
    internal sealed class InputControlInfoMock : IInputControlInfo
    {
        [NotNull]
        public string FieldName { get; set; } = string.Empty;

        public bool IsEditable { get; set; }

        public bool IsRequired { get; set; }

        public long TabOrder { get; set; }
    }
}
