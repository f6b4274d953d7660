using System;
using System.Windows.Forms;

namespace Jaltalia.ComponentModel;

/// <summary>Блокировка клавиатуры.</summary>
public sealed class KeyboardLock : IDisposable, IMessageFilter
{
    /// <summary>Первое сообщение клавиатуры.</summary>
    const int WM_KEYFIRST = 0x0100;
    /// <summary>Последнее сообщение клавиатуры.</summary>
    const int WM_KEYLAST = 0x0108;

    /// <summary>Начать перехват сообщений Windows.</summary>
    public KeyboardLock() => Application.AddMessageFilter(this);

    /// <summary>Освобождение ресурсов.</summary>
    public void Dispose() => Application.RemoveMessageFilter(this);

    /// <inheritdoc cref="M:IMessageFilter.PreFilterMessage(ref Message)"/>
    public bool PreFilterMessage(ref System.Windows.Forms.Message m) => ((m.Msg >= WM_KEYFIRST) && (m.Msg <= WM_KEYLAST));
}
