using System.Runtime.Serialization;

namespace Jaltalia.Windows.Forms.Diagnostics
{
    /// <summary>
    /// The entry type of an <see cref="System.Windows.Forms.Form" /> monitoring
    /// entry.
    /// </summary>
    [DataContract(Namespace = DiagnosticsContract.Namespace)]
    public enum FormMonitoringEntryType
    {
        /// <summary>
        /// A <see cref="System.Windows.Forms.Form" /> is shown.
        /// </summary>
        [EnumMember]
        Form,

        /// <summary>
        /// A <see cref="System.Windows.Forms.Form" />'s command is executed (
        /// <see cref="FormMonitoringEntry.MonitorArgument" /> containes the
        /// command).
        /// </summary>
        [EnumMember]
        Command,

        /// <summary>
        /// An Referential Entity is to be displayed. ( <see cref="FormMonitoringEntry.AdditionalData" />
        /// contains a semicolon separated name/value list of either
        /// <see cref="PersistenceFramework.EntityKey.PrimaryKey" />
        /// </summary>
        [EnumMember]
        Entity,

        /// <summary>
        /// An <see cref="System.Windows.Forms.Form" />'s search area is executed (
        /// <see cref="FormMonitoringEntry.MonitorArgument" /> is the name of a
        /// referential object).
        /// </summary>
        [EnumMember]
        Search,

        /// <summary>
        /// The input focus has changed. <see cref="FormMonitoringEntry.AdditionalData" />
        /// contains a semicolon separated name/value list of either the blog or the
        /// referential object name and the name of the property with the focus.
        /// </summary>
        [EnumMember]
        Focus
    }
}
