using Jaltalia.Net;
using System.Diagnostics;

namespace Jaltalia.Mocks.Net
{
    /// <summary>
    /// Represents a SFTP item mock.
    /// </summary>
    [DebuggerDisplay("{" + nameof(Name) + "} {" + nameof(Type) + "}")]
    public sealed class FtpListItemMock : IFtpListItem
    {
        /// <summary>
		/// Gets or sets the name of the file or directory.
		/// </summary>
		public string Name { get; set; } = string.Empty;

        /// <summary>
		/// Gets the size of the file in bytes.
		/// </summary>
		public long Size { get; set; }

        /// <summary>
		/// Gets the type of the file.
		/// </summary>
		public FtpObjectType Type { get; set; }
    }
}
