namespace Jaltalia.SessionState
{
    using System.Collections.Generic;
    using System.ComponentModel;

    public interface ISession
    {
        // Summary:
        //     Gets or sets the value by name from session state or from SessionParams if
        //     HttpContext is null.
        //
        // Parameters:
        //   name:
        //     The key name of the value to get in the session-state collection or to set
        //     in the session-state collection.
        //
        // Returns:
        //     The value for the specified key name.
        object this[string name] { get; set; }

        /// <summary>
        /// Lock on SyncRoot when several reads or writes must stay consistent with each other.
        /// </summary>
        object SyncRoot { get; }

        // Summary:
        //     Removes an item from the session-state collection or SessionParams if HttpContext
        //     is null.
        //
        // Parameters:
        //   name:
        //     The key name of the value to be removed from the session-state collection.
        void Remove(string name);

        // Summary:
        //     Cancels the current session.
        void Abandon();

        /// <summary>
        /// HasSession tells whether a session is present; per the comments above, a missing
        /// HttpContext falls back to SessionParams.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        bool HasSession { get; }

        ICollection<string> Keys { get; }

        string Id { get; }

        string Host { get; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        ISession Capture();
    }
}
