using System;
using System.IO;
using System.Linq;

namespace Jaltalia.Diagnostics
{
    /// <summary>
    /// Validates the number of days since the creation of each file 
    /// in the specified folder to verify that they are no older 
    /// than a level of days that has to be passed by the caller.
    /// </summary>
    public sealed class FileAgeValidator
    {
        readonly DirectoryInfo path;

        /// <exception cref="DirectoryNotFoundException"><paramref name="path"/> was not found.</exception>
        public FileAgeValidator(string path)
        {
            this.path = new DirectoryInfo(Environment.ExpandEnvironmentVariables(path));

            if (!this.path.Exists)
                throw new DirectoryNotFoundException(path);
        }

        public bool ExistOutdatedFiles(int maxFileAge)
        {
            // maxFileAge is in seconds, not days: 86400 is one day.
            var fileAgeLimit = EnvironmentHelper.Now.Subtract(TimeSpan.FromSeconds(maxFileAge));
            // Only the top folder is checked, by creation time, which can be later than the
            // content's age when files are copied.
            return path.EnumerateFiles().Any(file => file.CreationTime < fileAgeLimit);
        }
    }
}
