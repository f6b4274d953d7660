/*
 * Bit flags for what triggered a bindings change; each value is its own bit, so several actions
 * can be combined and tested one by one.
 */
using System;

namespace Jaltalia.PersistenceFramework.Internal
{	/// <summary>Defines the action that triggered a <see cref="SimpleContextAwareController.BindingsChanged"/>-event.</summary>
	[Flags]
	internal enum ChangeAction
	{	Wired = 0b1,
		ContextEntered = 0b10,
		Deleted = 0b100,
		Created = 0b1000,
		BeginEdit = 0b1_0000,
		EndEdit = 0b10_0000,
		CancelEdit = 0b100_0000,
		CheckDeletion = 0b1000_0000,
		Modified = 0b1_0000_0000,

		/// <summary>
		/// Wired 1 + Deleted 4 + Created 8 + Modified 256 gives 269 (0b1_0000_1101).
		/// </summary>
		MustCommit = Wired | Created | Deleted | Modified,
	}
}
