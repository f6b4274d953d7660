using System;
using System.Windows.Forms;

namespace Jaltalia.ComponentModel;

/// <summary>Представляет <see cref="TypeConverter"/> для преобразования значений пользовательского элемента управления (<see cref="UserControl"/>).</summary>
public sealed class UserControlTypeConverter : TypeConverterBase
{
    /// <inheritdoc cref="TypeConverterBase.BaseType"/>
    protected override Type BaseType => typeof(UserControl);
}
