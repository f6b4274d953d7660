/*
 * Test double for control info that counts every IsReadOnly assignment and keeps the read-only
 * state from construction. Tests can then see whether, and how often, the code under test changed
 * it.
 */
using Jaltalia.Gui;

namespace Jaltalia.Mocks.DataBinding
{
	internal sealed class ControlInfoMock : IControlInfo
	{
		internal ControlInfoMock(string memberName, bool isReadOnly)
		{
			MemberName = memberName;
			// Assigning the field rather than the property keeps CallsIntoSetReadOnly at zero
			// after construction.
			this.isReadOnly = isReadOnly;

			WasInitialReadOnly = IsReadOnly;
		}

		public string MemberName { get; }

		private bool isReadOnly;

		public bool IsReadOnly
		{
			get
			{
				return isReadOnly;
			}
			set
			{
				++CallsIntoSetReadOnly;
				isReadOnly = value;
			}
		}

		public int CallsIntoSetReadOnly { get; private set; }

		public int MaxLength { get; set; }

		public bool WasInitialReadOnly { get; }

		public DataBindingType DataBindingType => DataBindingType.Simple;

		public object? Control => null;
	}
}
