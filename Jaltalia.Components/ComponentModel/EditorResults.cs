
namespace Jaltalia.ComponentModel
{
	/// <summary>
	///     Describes what can be done with a record set when current is about to be left.
	/// </summary>
	public enum SaveChangesDecision
	{
		/// <summary>
		///     Specifies to revert.
		/// </summary>
		Revert = 1,

		/// <summary>
		///     Specifies to save.
		/// </summary>
		Save = 0,

		/// <summary>
		///     Specifies to cancel.
		/// </summary>
		Cancel = 2
	}

	/// <summary>
	///     Describes what was done with a record set when current was about to be left.
	/// </summary>
	public enum EditDocumentResult
	{
		/// <summary>
		///     Describes that nothing changed when the current document was about to be left.
		/// </summary>
		NothingChanged,

		/// <summary>
		///     Describes that changes were saved when current document was about to be left.
		/// </summary>
		ChangedAndSaved
	}

	/// <summary>
	///     Describes what has been done with regards to a delete operation.
	/// </summary>
	public enum DeleteObjectDecision
	{
		/// <summary>
		///     The object was deleted.
		/// </summary>
		Delete,

		/// <summary>
		///     The object was not deleted.
		/// </summary>
		DoNotDelete
	}
}
