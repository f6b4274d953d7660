using System;
using Jaltalia.Collections.Generic;

namespace Jaltalia.ComponentModel;

/// <summary>Представляет данные события, связанные с сохранением пользовательских настроек.</summary>
public sealed class PersistUserSettingsEventArgs : EventArgs
{
    /// <summary>Возвращает пользовательские настройки.</summary>
    /// <value>Пользовательские настройки.</value>
    /// <remarks>Пользовательские настройки - сериализованные в указанной последовательности пары "Ключ-Значение".</remarks>
    public PropertyBag Properties { get; }

    /// <summary>Инициализирует новый экземпляр класса <see cref="PersistUserSettingsEventArgs"/>.</summary>
    /// <param name="properties">Пользовательские настройки.</param>
    /// <exception cref="ArgumentNullException"><paramref name="properties"/> - ссылка на null.</exception>
    internal PersistUserSettingsEventArgs(PropertyBag properties) => Properties = properties ?? throw new ArgumentNullException(nameof(properties));
}
