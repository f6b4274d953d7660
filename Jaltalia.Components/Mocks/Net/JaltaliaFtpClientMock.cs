using System;
using Jaltalia.Annotations;
using Jaltalia.Net;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Jaltalia.Mocks.Net
{
    /// <summary>
    /// Mocks the <see cref="IJaltaliaFtpClient"/> class.
    /// </summary>
    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Does not implement finalizer.")]
    [Serializable]
    public class JaltaliaFtpClientMock : IJaltaliaFtpClient
    {
        /// <summary>
        /// The top of the stack is the deepest directory. The stack is immutable, so each
        /// navigation step replaces the field with a new stack.
        /// </summary>
        private IImmutableStack<string> currentPath = ImmutableStack<string>.Empty;

        /// <summary>
		/// Gets the Full path with virtual directory to operate on.
		/// </summary>
		public string CurrentPath => currentPath.Reverse().ToString("/");

        /// <summary>
        /// Gets or sets a value, in miliseconds, determining how long a connection will be kept open while waiting for network read operations to complete. Useful if very large files will be transferred.
        /// Default is 1 minute.
        /// </summary>
        public virtual TimeSpan ReadTimeout { get; set; }

        /// <summary>
        /// Gets or sets a value, in miliseconds, determining how long a connection will be kept open while waiting for network write operations to complete. Useful if very large files will be transferred.
        /// Default is 1 minute.
        /// </summary>
        public virtual TimeSpan WriteTimeout { get; set; }

        /// <summary>
		/// Adds new Subdirectory to open directory.
		/// </summary>
		/// <param name="directoryName"><see cref="string"/> containing Name of Directory.</param>
		[MayOmitBaseMethodCall]
        public virtual void CreateSubdirectory(string directoryName)
        {
        }

        /// <summary>
		/// Download one file from the Remote server.
		/// </summary>
		[MayOmitBaseMethodCall]
        public virtual void Download(string source, string target)
        {
        }

        /// <summary>
		/// Enumerates the items in current directory.
		/// </summary>
		/// <returns>List of Items</returns>
		public virtual IEnumerable<IFtpListItem> GetListing()
        {
            // The listing is always empty. Override this overload to supply items; the directory
            // overload delegates here, so one override serves both.
            return Enumerable.Empty<IFtpListItem>();
        }

        /// <summary>
		/// Enumerates the items in current directory.
		/// </summary>
		/// <param name="directoryName"><see cref="string"/> containing Name of Directory.</param>
		/// <returns>List of Items</returns>
		public virtual IEnumerable<IFtpListItem> GetListing(string directoryName)
        {
            // directoryName is not used, so every directory returns the same listing.
            return GetListing();
        }

        /// <summary>
		/// Goes to Subdirectory in current directory.
		/// </summary>
		/// <param name="subdirectoryName">Name of Subdirectory.</param>
		public virtual void GotoDirectory(string subdirectoryName)
        {
            // Names are pushed without checks. Going to "a" and then "b" puts "b" on top, and
            // CurrentPath reverses the stack so that "a" comes first.
            currentPath = currentPath.Push(subdirectoryName);
        }

        /// <summary>
		/// Goes to parent directory when not in the top directory.
		/// </summary>
		public virtual void GotoParentDirectory()
        {
            // At the top directory this does nothing. Popping an empty ImmutableStack would throw
            // InvalidOperationException.
            if (!currentPath.IsEmpty)
            {
                currentPath = currentPath.Pop();
            }
        }

        /// <summary>
        /// Opens a stream to a file, without changing the current Directory.
        /// The stream can only be read, and it should be closed when not in use.
        /// </summary>
        /// <param name="path">The path to the file which should be opened.</param>
        /// <returns>A stream for reading the file from the ftp directory.</returns>
        public virtual Stream OpenRead(string path)
        {
            // Each call returns a new empty stream, which the caller owns.
            return new MemoryStream();
        }

        /// <summary>
        /// Removes "Empty Directory" from current directory
        /// </summary>
        /// <param name="directoryName">Name of directory to remove</param>
        [MayOmitBaseMethodCall]
        public virtual void RemoveDirectory(string directoryName)
        {
        }

        /// <summary>
        /// Removes a file from file server.
        /// </summary>
        /// <param name="filename"><see cref="string"/> containing path and filename of File.</param>
        [MayOmitBaseMethodCall]
        public virtual void RemoveFile(string filename)
        {
        }

        /// <summary>
		/// Upload file to the server.
		/// </summary>
		[MayOmitBaseMethodCall]
        public virtual void Upload(Stream source, string target, bool uploadAsTempFile)
        {
        }

        /// <summary>
		/// Upload file to the server.
		/// </summary>
		[MayOmitBaseMethodCall]
        public virtual void Upload(string source, string target, bool uploadAsTempFile)
        {
        }

        /// <summary>
        /// Creates another instance of this type but starting in a certain directory.
        /// </summary>
        public IJaltaliaFtpClient Clone(string startingPath)
        {
            // This creates the runtime type through its parameterless constructor, which may be
            // non-public. The new client starts at the top directory with default timeouts, and
            // startingPath is not applied. A subclass without such a constructor makes this throw.
            return (IJaltaliaFtpClient)Activator.CreateInstance(GetType(), true)!;
        }

        /// <summary>
		/// Cleans up all resources.
		/// </summary>
		public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
