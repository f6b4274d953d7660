/*
 * Declares client settings: connection pool size and its wait-time thresholds, extra mail hosts
 * and credentials, data-access endpoints, WCF duration and logging switches, a logging length cap,
 * and local-debug flags. Each property reads and writes the base-class indexer under a string key,
 * and its attribute supplies the default when the key is absent. Two static helpers turn the wait
 * thresholds into TimeSpans in seconds. When no section is available they fall back to the
 * constants, so callers need not check availability themselves.
 */
using System;
using System.Configuration;

namespace Jaltalia.Configuration
{
    /// <summary>
    /// Read from the "jaltaliaClient" section. When several files provide it, the base class merges
    /// them into Settings.
    /// </summary>
    public sealed class JaltaliaClientConfigurationSection : JaltaliaConfigurationSectionBase<JaltaliaClientConfigurationSection>
    {
        private const string sMaximumConnectionPoolSize = "maximumConnectionPoolSize";
        
        /// <summary>
        /// These constants are used both as attribute defaults and as fallbacks in the static
        /// TimeSpan helpers, so the two cannot drift apart.
        /// </summary>
        private const int MaximumConnectionPoolSizeWaitTimeWarningDefault = 10;
        private const int MaximumConnectionPoolSizeWaitTimeErrorDefault = 50;
        private const string sMaximumConnectionPoolSizeWaitTimeWarning = "maximumConnectionPoolSizeWaitTimeWarning";
        private const string sMaximumConnectionPoolSizeWaitTimeError = "maximumConnectionPoolSizeWaitTimeError";
        private const string sAdditionalMailHosts = "additionalMailHosts";
        private const string sMailUserName = "mailUserName";
        private const string sMailPassword = "mailPassword";
        private const string sDataAccessServerEndpoints = "dataAccessServerEndpoints";
        private const string sWcfMaxDuration = "wcfMaxDuration";
        private const string sWcfLogDetails = "wcfLogDetails";
        private const string sDebugWebServicesLocal = "debugWebServicesLocal";
        private const string sDebugMessageQueueServicesLocal = "debugMessageQueueServicesLocal";
        private const string sMaxParameterLengthForLogging = "maxParameterLengthForLogging";

        [ConfigurationProperty(sMaximumConnectionPoolSize, DefaultValue = 10)]
        public int MaximumConnectionPoolSize
        {
            get => (int)this[sMaximumConnectionPoolSize];
            set => this[sMaximumConnectionPoolSize] = value;
        }

        [ConfigurationProperty(sMaximumConnectionPoolSizeWaitTimeWarning, DefaultValue = MaximumConnectionPoolSizeWaitTimeWarningDefault)]
        public int MaximumConnectionPoolSizeWaitTimeWarning
        {
            get => (int)this[sMaximumConnectionPoolSizeWaitTimeWarning];
            set => this[sMaximumConnectionPoolSizeWaitTimeWarning] = value;
        }

        /// <summary>
        /// IsAvailable is checked first, so a missing section yields the 10-second default instead
        /// of the exception Settings would throw. When a section is available, a configured 30
        /// gives 30 seconds.
        /// </summary>
        internal static TimeSpan MaximumConnectionPoolSizeWaitTimeWarningTimeSpan =>
            TimeSpan.FromSeconds(IsAvailable ? Settings.MaximumConnectionPoolSizeWaitTimeWarning : MaximumConnectionPoolSizeWaitTimeWarningDefault);

        [ConfigurationProperty(sMaximumConnectionPoolSizeWaitTimeError, DefaultValue = MaximumConnectionPoolSizeWaitTimeErrorDefault)]
        public int MaximumConnectionPoolSizeWaitTimeError
        {
            get => (int)this[sMaximumConnectionPoolSizeWaitTimeError];
            set => this[sMaximumConnectionPoolSizeWaitTimeError] = value;
        }

        /// <summary>
        /// Same pattern as the warning threshold, falling back to 50 seconds.
        /// </summary>
        internal static TimeSpan MaximumConnectionPoolSizeWaitTimeErrorTimeSpan =>
            TimeSpan.FromSeconds(IsAvailable ? Settings.MaximumConnectionPoolSizeWaitTimeError : MaximumConnectionPoolSizeWaitTimeErrorDefault);

        [ConfigurationProperty(sAdditionalMailHosts, IsRequired = false)]
        public MailConfigurationElementCollection AdditionalMailHosts => (MailConfigurationElementCollection)this[sAdditionalMailHosts];

        [ConfigurationProperty(sMailUserName, IsRequired = false)]
        public string MailUserName => (string)this[sMailUserName];

        [ConfigurationProperty(sMailPassword, IsRequired = false)]
        public string MailPassword => (string)this[sMailPassword];

        [ConfigurationProperty(sDataAccessServerEndpoints, IsRequired = false)]
        public DataAccessServerEndpointElementCollection DataAccessServerEndpoints => (DataAccessServerEndpointElementCollection)this[sDataAccessServerEndpoints];

        [ConfigurationProperty(sWcfMaxDuration, DefaultValue = 15)]
        public int WcfMaxDuration => (int)this[sWcfMaxDuration];

        [ConfigurationProperty(sWcfLogDetails, DefaultValue = true)]
        public bool WcfLogDetails => (bool)this[sWcfLogDetails];

        [ConfigurationProperty(sMaxParameterLengthForLogging, DefaultValue = 1024)]
        public int MaxParameterLengthForLogging => (int)this[sMaxParameterLengthForLogging];

        [ConfigurationProperty(sDebugWebServicesLocal, DefaultValue = false)]
        public bool DebugWebServicesLocal
        {
            get => (bool)this[sDebugWebServicesLocal];
            set => this[sDebugWebServicesLocal] = value;
        }

        [ConfigurationProperty(sDebugMessageQueueServicesLocal, DefaultValue = false)]
        public bool DebugMessageQueueServicesLocal
        {
            get => (bool)this[sDebugMessageQueueServicesLocal];
            set => this[sDebugMessageQueueServicesLocal] = value;
        }

        /// <summary>
        /// Returning false lets the setters above assign values on a section loaded by the
        /// configuration system, which otherwise rejects changes to a read-only element.
        /// </summary>
        public override bool IsReadOnly() => false;
    }
}
