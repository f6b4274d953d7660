using System.Data;

namespace Jaltalia.Runtime.InteropServices.Internal;

internal partial struct AsyncRequest
{
    /// <summary>
    /// Null is stored only where the field allows it.
    /// </summary>
    private void SetString(RequestField field, string? value, bool allowNull)
    {
        if (value == null && !allowNull)
            throw new ArgumentNullException(field.ToString());

        this.Row.SetField((int)field, value);
    }
}
