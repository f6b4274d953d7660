using System;
using System.ComponentModel;

namespace Jaltalia.ComponentModel
{	/// <summary>Defines the <strong>INTERMEDIATE</strong> interface for handling MemberChanging-events,
	/// in opposite to <see cref="INotifyMemberChanged"/>.
	/// The INTERMEDIATE event is fired BEFORE member changing. This also means old value still set.</summary>
	/// <seealso cref="INotifyMemberChanged">INotifyMemberChanged Event</seealso>
	public interface INotifyMemberChanging : INotifyPropertyChanging
	{	//	The <see cref="INotifyPropertyChanging.PropertyChanging"/>-event is fired only for real subscribers,
		//	not the FRAMEWORKs obligation to keep the values in sync with the database columns.

		/// <summary>Occurs before a member of a <see cref="IKeyedItem{TKey}"/> changes.</summary>
		/// <remarks>Mental filter for recognized internal members has been applied.
		/// This means: On change of a member, that only changes FRAMEWORK internal members, no event will be fired.</remarks>
		event EventHandler<MemberChangingEventArgs> MemberChanging;
	}
}
