/*
 * Describes one archive: a required directory path and the per-application permissions nested
 * under it.
 */
namespace Jaltalia.Configuration.DataAccessServer
{
    using System.Configuration;
    using System.IO;

    public sealed class ArchiveConfigurationElement : JaltaliaConfigurationElementBase
    {
        private const string sPath = "path";

        private const string sApplications = "applications";

        [ConfigurationProperty(sPath, IsRequired = true)]
        public string Path
        {
            get { return (string)this[sPath]; }
            set
            {
                // Setting a path that is not an existing directory throws
                // DirectoryNotFoundException; values loaded from the configuration file do not
                // pass through this setter and are not checked.
                if (!Directory.Exists(value))
                {
                    throw new DirectoryNotFoundException(JaltaliaErrors.DirectoryNotFound.FormatWith(value));
                }

                this[sPath] = value;
            }
        }

        [ConfigurationProperty(sApplications)]
        public ArchiveApplicationConfigurationElementCollection Applications => (ArchiveApplicationConfigurationElementCollection)this[sApplications];
    }
}
