/*
 * Exposes the service's configuration attributes as typed read-only properties. ServiceName,
 * DisplayName and Description pass through Revise, which swaps {Id} for the trailing digits of the
 * folder holding the main assembly. Those digits are worked out once and cached in idString, and
 * Id parses them into a number. The numeric, flag and mail settings are returned exactly as read,
 * with the declared defaults used when an attribute is absent.
 */
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using Jaltalia.Annotations;
using Jaltalia.Configuration;
using Jaltalia.Diagnostics;
using Jaltalia.Serialization;
using JetBrains.Annotations;

namespace Jaltalia.ServiceProcess
{
    public abstract partial class JaltaliaWindowsServiceConfigurationSectionBase<TConfigSection>
    {
        /// <summary>
        /// Each constant is both the declared property name and the indexer key, so it must match
        /// the attribute name written in the configuration file.
        /// </summary>
        private const string sServiceName = "serviceName";
        private const string sDisplayName = "displayName";
        private const string sDescription = "description";
        private const string sPollingInterval = "pollingInterval";
        private const string sFailureInterval = "failureInterval";
        private const string sStopTimeout = "stopTimeout";
        private const string sStopWaitStep = "stopWaitStep";
        private const string sSendErrorMails = "sendErrorMails";
        private const string sErrorMailSender = "errorMailSender";
        private const string sErrorMailReceiver = "errorMailReceiver";

        /// <summary>
        /// Marked required, so the section fails to load when this attribute is missing.
        /// </summary>
        [ConfigurationProperty(sServiceName, IsRequired = true)]
        public string ServiceName
        {
            get => Revise((string)this[sServiceName]);
        }

        [ConfigurationProperty(sDisplayName, IsRequired = true)]
        public string DisplayName
        {
            get => Revise((string)this[sDisplayName]);
        }

        [ConfigurationProperty(sDescription, IsRequired = true)]
        public string Description
        {
            get => Revise((string)this[sDescription]);
        }

        /// <summary>
        /// The value is in seconds; no validator is declared, so any integer is passed through.
        /// </summary>
        [ConfigurationProperty(sPollingInterval, DefaultValue = 10), UsedImplicitly]
        public int PollingInterval
        {
            get => (int)this[sPollingInterval];
        }

        [ConfigurationProperty(sFailureInterval, DefaultValue = 300), UsedImplicitly]
        public int FailureInterval
        {
            get => (int)this[sFailureInterval];
        }

        /// <summary>
        /// StopTimeout caps the whole stop wait, and StopWaitStep sets the length of each join step
        /// within it; both are in seconds.
        /// </summary>
        [ConfigurationProperty(sStopTimeout, DefaultValue = 300), UsedImplicitly]
        public int StopTimeout
        {
            get => (int)this[sStopTimeout];
        }

        [ConfigurationProperty(sStopWaitStep, DefaultValue = 5), UsedImplicitly]
        public int StopWaitStep
        {
            get => (int)this[sStopWaitStep];
        }

        [ConfigurationProperty(sSendErrorMails, DefaultValue = true), UsedImplicitly]
        public bool SendErrorMails
        {
            get => (bool)this[sSendErrorMails];
        }

        [ConfigurationProperty(sErrorMailSender), UsedImplicitly]
        public string ErrorMailSender
        {
            get => (string)this[sErrorMailSender];
        }

        [ConfigurationProperty(sErrorMailReceiver), UsedImplicitly]
        public string ErrorMailReceiver
        {
            get => (string)this[sErrorMailReceiver];
        }

        /// <summary>
        /// Null means not yet computed; an empty result is not null, so it is cached as well.
        /// </summary>
        private string idString;

        private string IdString
        {
            // Computed once: the trailing digits of the folder holding the main assembly, e.g.
            // "Worker12" gives "12" and "Worker" gives an empty string.
            get => idString ?? (idString = Regex.Match(new FileInfo(EnvironmentHelper.MainAssembly.Location).Directory.Name, @"\d*$") is var match && match.Success ? match.Value : string.Empty);
        }
        /// <summary>
        /// A null value stays null, and text without {Id} comes back unchanged.
        /// </summary>
        private string Revise(string value)
        {
            // Lets several copies of one service run side by side, e.g. "Sync{Id}" becomes
            // "Sync12".
            return value?.Replace("{Id}", IdString, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Null when the folder name ends in no digits.
        /// </summary>
        public int? Id => IdString.IsNullOrEmpty() ? (int?)null : StringConvert.ToValue<int>(IdString);
    }
}
