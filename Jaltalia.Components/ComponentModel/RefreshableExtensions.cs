/*
 * Extension that refreshes an IRefreshable only when it is not null and not yet disposed, so
 * callers need no checks of their own.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.ComponentModel
{
    [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
    public static class RefreshableExtensions
    {
        #region Public Methods

        public static void TryRefresh(this IRefreshable? refreshable)
        {
            if (refreshable != null && !refreshable.WasDisposed)
            {
                refreshable.Refresh();
            }
        }
        #endregion
    }
}
