using System;
using System.ComponentModel;

namespace Jaltalia.ComponentModel
{	/// <summary>Defines the REAL interface for handling MemberChanged-events, in opposite to <see cref="INotifyMemberChanging"/>.
	/// The INTERMEDIATE event is fired AFTER member changed. This also means new value is allready set.</summary>
	/// <seealso cref="INotifyMemberChanging">NotifyPropertyChanging and MemberChanging Events</seealso>
	public interface INotifyMemberChanged : INotifyPropertyChanged
	{	//	The <see cref="INotifyPropertyChanged.PropertyChanged"/>-event is fired only for real subscribers,
		//	not the FRAMEWORKs obligation to keep the values in sync with the database columns.

		/// <summary>Occurs after a member of a <see cref="IKeyedItem{TKey}"/> has changed.</summary>
		/// <remarks>Mental filter for recognalized internal members has been applied.
		/// This means: On change of a member, that only changes FRAMEWORK internal members, no event will be fired.</remarks>
		event EventHandler<MemberChangedEventArgs> MemberChanged;
	}
}
