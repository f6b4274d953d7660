using System;
using System.Data;

namespace Jaltalia.Data.Server.Mocks
{
  /// <summary>
  /// Diese Klasse emuliert eine Datenbanktransaktion.
  /// </summary>
  internal sealed class DbTransactionMock : IDbTransaction
  {
    /// <summary>Liefert, ob die Transaktion ungültig ist.</summary>
    internal Boolean IsZombied { get; set; }
    /// <summary>Liefert, ob die Transaktion über Rollback zurückgenommen wurde.</summary>
    internal Boolean WasRollbackCalled { get; private set; }
    /// <summary>Liefert, ob die Transaktion bestätigt wurde.</summary>
    internal Boolean WasCommitted { get; private set; }
    /// <summary>Liefert die Ausnahme, die beim Rollback ausgelöst wird, oder <c>null</c>.</summary>
    internal Exception RollbackException { get; set; }

    /// <inheritdoc/>
    public IDbConnection Connection
    {
      // Never linked to a connection; tests only look at the flags.
      get { return null; }
    }

    /// <inheritdoc/>
    public void Commit()
    {
      this.WasCommitted = true;
    }

    /// <inheritdoc/>
    public IsolationLevel IsolationLevel
    {
      // Chaos is a fixed value and does not reflect any real isolation level.
      get { return IsolationLevel.Chaos; }
    }

    /// <inheritdoc/>
    public void Rollback()
    {
      // The flag is set before any throw, so tests see that a rollback was tried even when it
      // fails.
      this.WasRollbackCalled = true;

      if (this.IsZombied)
      {
        // A zombied transaction takes precedence over a configured RollbackException.
        throw new InvalidTimeZoneException("Dead transaction walking!");
      }

      if (this.RollbackException != null)
      {
        throw this.RollbackException;
      }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
    }
  }
}
