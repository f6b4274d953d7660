using Jaltalia.Mocks.Workflow.Internal;
using Jaltalia.Workflow.Persistence;
using Jaltalia.Workflow.StateMachines;
using System.Collections.Generic;

namespace Jaltalia.Mocks.Workflow
{
	/// <summary>
	/// Simple mock implementation of <see cref="IStateMachineInstance"/>.
	/// </summary>
	public sealed class StateMachineInstanceMock : IStateMachineInstance
	{
		/// <summary>
		/// These lists grow only through CreateVariable and CreateHistoryEntry. Variables and
		/// History expose the same lists, so an enumeration also shows entries added later.
		/// </summary>
		private readonly IList<StateMachineHistoryEntryMock> history = new List<StateMachineHistoryEntryMock>();
		private readonly IList<StateMachineVariableMock> variables = new List<StateMachineVariableMock>();

		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		public string Version { get; set; } = string.Empty;

		/// <summary>
		/// Gets or sets the name of the current state of the state-machine.
		/// </summary>
		public string CurrentStateName { get; set; } = string.Empty;

		/// <summary>
		/// Creates a new instance of the <see cref="StateMachineInstanceMock"/> class.
		/// </summary>
		public StateMachineInstanceMock(string stateMachineTypeName)
		{
			// This ID is the object's hash code widened to long. It is not guaranteed to be unique
			// and can change between runs; use the other constructor when a test needs a fixed ID.
			Id = GetHashCode();
			StateMachineTypeName = stateMachineTypeName;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="StateMachineInstanceMock"/> class.
		/// </summary>
		public StateMachineInstanceMock(long id, string stateMachineTypeName)
		{
			Id = id;
			StateMachineTypeName = stateMachineTypeName;
		}

		/// <summary>
		/// Gets the ID.
		/// </summary>
		public long Id { get; }

		/// <summary>
		/// Gets or sets the type name of the state-machine.
		/// </summary>
		public string StateMachineTypeName { get; set; }

		/// <summary>
		/// Gets or sets the execution-state.
		/// </summary>
		public ExecutionState ExecutionState { get; set; }

		/// <summary>
		/// Gets or sets the last error.
		/// </summary>
		public string? LastError { get; set; }

		/// <summary>
		/// Gets or sets the parent state-machine.
		/// </summary>
		public IStateMachineInstance? Parent { get; internal set; }

		/// <summary>
		/// Gets whether this object is read-only.
		/// </summary>
		public bool IsReadOnly { get; internal set; }

		/// <summary>
		/// Acquires a lock; does nothing in this mock.
		/// </summary>
		public void AcquireLock()
		{
		}

		/// <summary>
		/// Gets the variables.
		/// </summary>
		public IEnumerable<IStateMachineVariable> Variables => variables;

		/// <summary>
		/// Creates a new <see cref="IStateMachineVariable"/> instance.
		/// </summary>
		public IStateMachineVariable CreateVariable()
		{
			StateMachineVariableMock variable = new StateMachineVariableMock();
			// The variable is added before it is returned, so values the caller sets afterwards
			// are visible through Variables.
			variables.Add(variable);
			return variable;
		}

		/// <summary>
		/// Gets the history.
		/// </summary>
		public IEnumerable<IStateMachineHistoryEntry> History => history;

		/// <summary>
		/// Creates a new <see cref="IStateMachineHistoryEntry"/> instance.
		/// </summary>
		public IStateMachineHistoryEntry CreateHistoryEntry()
		{
			StateMachineHistoryEntryMock entry = new StateMachineHistoryEntryMock();
			// The entry is added before it is returned, so the caller fills it in place and
			// History shows the result.
			history.Add(entry);
			return entry;
		}
	}
}

namespace Jaltalia.Mocks.Workflow.Internal
{
	/// <summary>
	/// These are internal data holders; nothing outside the instance mock creates them.
	/// </summary>
	internal sealed class StateMachineHistoryEntryMock : IStateMachineHistoryEntry
	{
		public string StateName { get; set; } = string.Empty;
		public System.DateTime CreationDate { get; set; }
	}

	internal sealed class StateMachineVariableMock : IStateMachineVariable
	{
		public string Name { get; set; } = string.Empty;
		public string TypeName { get; set; } = string.Empty;
		public string? Value { get; set; }
	}
}
