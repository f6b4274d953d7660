using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;

using Jaltalia.Configuration;

namespace Jaltalia.Data.Interfaces
{
    /// <summary>
    /// Wraps the information about a deployment file.
    /// </summary>
    [DataContract(Namespace = DataAccessContract.Namespace)]
    [DebuggerDisplay(@"File = {" + nameof(Path) + @"}")]
    public sealed class JaltaliaDeploymentFileInfo
    {
        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets the file size in bytes.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long FileSize { get; set; }

        /// <summary>
        /// Gets the relative path.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Path { get; set; } = default!;

        /// <summary>
        /// Returns the full path.
        /// </summary>
        /// <returns>The full path.</returns>
        public override string ToString() =>
            $"{Path} (Size: {FileSize / 1024} KB; Time: {Timestamp})";

        /// <summary>
        /// The full filename including path.
        /// </summary>
        private readonly string fullFilename;

        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaDeploymentFileInfo"/> class.
        /// </summary>
        /// <param name="path">The relative path.</param>
        public JaltaliaDeploymentFileInfo(string path)
        {
            // Without a full filename, GetFullFilename resolves the path from the application's
            // deployment folder.
            Path = path;
            fullFilename = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaDeploymentFileInfo"/> class,
        /// collecting the size and timestamp.
        /// </summary>
        /// <param name="relativeFilename">The relative filename.</param>
        /// <param name="fullFilename">The full filename including path.</param>
        public JaltaliaDeploymentFileInfo(string relativeFilename, string fullFilename)
        {
            Path = relativeFilename;
            this.fullFilename = fullFilename;
            // This reads the file system at once, so the file must exist or building the object
            // fails.
            FileInfo info = new FileInfo(this.fullFilename);
            FileSize = info.Length;
            // The timestamp is kept in UTC so it compares equally on machines in different time
            // zones.
            Timestamp = info.LastWriteTimeUtc;
        }

        /// <summary>
        /// Gets the full filename including path.
        /// </summary>
        /// <param name="applicationName">The application name.</param>
        /// <returns>The full filename including path.</returns>
        public string GetFullFilename(string applicationName)
        {
            // A full filename given at construction wins over the configured application folder.
            if (!fullFilename.IsNullOrEmpty())
            {
                return fullFilename;
            }
            else
            {
                var folder = Configuration.DataAccessServer.DeploymentApplicationConfigurationElementCollection
                    .GetFolder(applicationName);
                // The relative path is appended to the folder with the platform separator, e.g.
                // folder "C:\Apps\X" and path "bin\a.dll" give "C:\Apps\X\bin\a.dll".
                return $"{folder}{System.IO.Path.DirectorySeparatorChar}{Path}";
            }
        }
    }
}
