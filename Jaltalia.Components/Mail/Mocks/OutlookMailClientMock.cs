/*
 * Installs itself as the client every OutlookMailer sends through, and remembers the previous
 * client so disposal can put it back.
 */
using Jaltalia.Mail.Internal;

namespace Jaltalia.Mail.Mocks;

/// <summary>
/// Outlook mail client mock.
/// </summary>
public sealed class OutlookMailClientMock : OutlookMailClientMockBase
{
    readonly IOutlookMailClient old;

    /// <inheritdoc/>
    public OutlookMailClientMock()
    {
        old = OutlookMailer.Initialize(this);
    }

    /// <inheritdoc/>
    public override void Dispose()
    {
        // Restores the client replaced at construction.
        OutlookMailer.Initialize(old);
        base.Dispose();
    }
}
