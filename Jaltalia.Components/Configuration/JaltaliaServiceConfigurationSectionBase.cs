/*
 * Adds settings shared by service hosts to the section base: a required main assembly name,
 * assemblies to auto-load, type names for an initializer and for repository and monitoring
 * providers, a monitoring interval, and a WCF timeout. The timeout is not declared by attribute.
 * Instead it is a ConfigurationProperty object added to Properties in the constructor and read
 * through the base indexer that takes that object.
 */
using System;
using System.Configuration;

namespace Jaltalia.Configuration
{
    public abstract class JaltaliaServiceConfigurationSectionBase<TSection> : JaltaliaConfigurationSectionBase<TSection>, IJaltaliaServiceConfigurationSection where TSection : JaltaliaServiceConfigurationSectionBase<TSection>, new()
    {
        private const string sMainAssemblyName = "mainAssemblyName";
        private const string sAutoLoadAssemblies = "autoLoadAssemblies";
        private const string sInitializerType = "initializerType";
        private const string sServiceRepositoryProviderType = "serviceRepositoryProviderType";
        private const string sServiceMonitoringProviderType = "serviceMonitoringProviderType";
        private const string sServiceMonitoringBulkInterval = "serviceMonitoringBulkInterval";
        /// <summary>
        /// Static, so every instance adds the same property object; it defaults to 10 minutes.
        /// Because it is in Properties, the merge in the base class includes it as well.
        /// </summary>
        private static readonly ConfigurationProperty wcfTimeout = new ConfigurationProperty("wcfTimeout", typeof(TimeSpan), TimeSpan.FromMinutes(10));

        protected JaltaliaServiceConfigurationSectionBase() => Properties.Add(wcfTimeout);

        [ConfigurationProperty(sMainAssemblyName, IsRequired = true)]
        public string MainAssemblyName => (string)this[sMainAssemblyName];

        [ConfigurationProperty(sAutoLoadAssemblies)]
        public AutoLoadAssemblyConfigurationElementCollection AutoLoadAssemblies => (AutoLoadAssemblyConfigurationElementCollection)this[sAutoLoadAssemblies];

        [ConfigurationProperty(sInitializerType, IsRequired = false)]
        public string InitializerType => (string)this[sInitializerType];

        [ConfigurationProperty(sServiceRepositoryProviderType)]
        public string ServiceRepositoryProviderType => (string)this[sServiceRepositoryProviderType];

        [ConfigurationProperty(sServiceMonitoringProviderType)]
        public string ServiceMonitoringProviderType => (string)this[sServiceMonitoringProviderType];

        [ConfigurationProperty(sServiceMonitoringBulkInterval)]
        public TimeSpan ServiceMonitoringBulkInterval => (TimeSpan)this[sServiceMonitoringBulkInterval];

        public TimeSpan WcfTimeout
        {
            // The base indexer taking a ConfigurationProperty bypasses the string-trimming
            // indexer, which has no effect on a TimeSpan anyway.
            get => (TimeSpan)base[wcfTimeout];
            set => base[wcfTimeout] = value;
        }
    }
}
