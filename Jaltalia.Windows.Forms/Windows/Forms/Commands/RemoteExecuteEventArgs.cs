namespace Jaltalia.Windows.Forms.Commands;

/// <summary>
/// Ereignisdaten für die Remoteausführung
/// </summary>
public sealed class RemoteExecuteEventArgs : ExecuteEventArgs
{
	internal RemoteExecuteEventArgs()
	{
	}

	/// <summary>
	/// Parameter für die Remote-Ausführung
	/// </summary>
	public IList<object> Parameters
	{
		// Parameters is stored in the base Parameter slot and must be a list of objects when read.
		get { return JaltaliaAssert.EnsureIs<IList<object>>(this.Parameter); }
		internal set { this.Parameter = value; }
	}

	/// <summary>
	/// Gibt den Parameter als das spezifizierte Element zurück.
	/// </summary>
	/// <typeparam name="T">Der Typ, als den der Parameter zurückgegeben werden soll.</typeparam>
	/// <param name="index">Der Index des Parameters, welcher zurückgegeben werden soll.</param>
	/// <returns>Der als T konvertierte Parameter an der gegebenen Indexposition.</returns>
	public T Get<T>(int index)
	{
		// Checked conversion; index out of range throws from the list itself.
		return JaltaliaAssert.EnsureIs<T>(this.Parameters[index]);
	}

	/// <summary>
	/// Gibt den Parameter als das spezifizierte, nullable Element zurück.
	/// </summary>
	/// <typeparam name="T">Der Typ, als den der Parameter zurückgegeben werden soll.</typeparam>
	/// <param name="index">Der Index des Parameters, welcher zurückgegeben werden soll.</param>
	/// <returns>Der als T konvertierte Parameter an der gegebenen Indexposition.</returns>
	/// <remarks>Im Gegensatz zu <see cref="Get{T}"/> wird der Parameter ohne Prüfung direkt konvertiert.
	/// Die Konvertierung kann daher zur Laufzeit fehlschlagen.</remarks>
	public T GetNullable<T>(int index)
	{
		// Unchecked cast, so a null entry yields null for reference or nullable types, but throws
		// for a non-nullable value type.
		return (T)this.Parameters[index];
	}

	/// <summary>
	/// Komplexes Rückgabeergebnis bzw. null für Aktionen ohne Rückgabeergebnis. Ist der Rückgabewert primitiv (boolean, number, string) dann bitte direkt zurückgeben. Sollen komplexe Typen via IDispatch behandelt werden, müssen diese zu einem COM-Objekt geparst werden. Für Collections und HashTables bietet .NET bereits IDispatch-Wrapper an.
	/// </summary>
	public object Result { get; set; }
}
