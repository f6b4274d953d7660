/*
 * A disposable trigger, hidden from editor browsing, that can be executed, reports whether it is
 * executing and raises StateChanged.
 */
using System;
using System.ComponentModel;

namespace Jaltalia.Gui;

[EditorBrowsable( EditorBrowsableState.Never )]
public interface IReadOnlyTrigger : IDisposable
{
	void Execute();
	event EventHandler StateChanged;
	bool IsExecuting { get; }
}
