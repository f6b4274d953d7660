/*
 * Holds the read, write and delete flags an archive grants to one application or application
 * group, named by the base element. All three default to false, so an attribute that is left out
 * reads as false.
 */
namespace Jaltalia.Configuration.DataAccessServer
{
    using System.Configuration;

    public sealed class ArchiveApplicationConfigurationElement : JaltaliaConfigurationElementBase
    {
        private const string sAllowRead = "allowRead";

        private const string sAllowWrite = "allowWrite";

        private const string sAllowDelete = "allowDelete";

        [ConfigurationProperty(sAllowRead, DefaultValue = false)]
        public bool AllowRead
        {
            get { return (bool)this[sAllowRead]; }
            set { this[sAllowRead] = value; }
        }

        [ConfigurationProperty(sAllowWrite, DefaultValue = false)]
        public bool AllowWrite
        {
            get { return (bool)this[sAllowWrite]; }
            set { this[sAllowWrite] = value; }
        }

        [ConfigurationProperty(sAllowDelete, DefaultValue = false)]
        public bool AllowDelete
        {
            get { return (bool)this[sAllowDelete]; }
            set { this[sAllowDelete] = value; }
        }
    }
}
