/*
 * Generic base for configuration sections. It finds a section under a name derived from the type,
 * then gathers its copies from the application configuration, an optional bypass file and any
 * listed sub-configuration files. It exposes both the list (AllSettings) and one merged instance
 * (Settings), each cached in a static field per closed generic type and filled lazily through
 * LazyInitializer. ResetAll clears both caches, and IsAvailable probes loading without throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Jaltalia.Diagnostics;

namespace Jaltalia.Configuration
{
    public abstract class JaltaliaConfigurationSectionBase<TSection> : ConfigurationSection where TSection : JaltaliaConfigurationSectionBase<TSection>, new()
    {
        private const string sBypassForConfiguration = "bypassForConfiguration";
        private const string sSubConfigurations = "subConfigurations";

        protected JaltaliaConfigurationSectionBase() { }

        private static IList<TSection> allSettings;
        private static TSection settings;

        /// <summary>
        /// If GetSettings throws, the field stays null and the next access tries again. Concurrent
        /// first calls may each run GetSettings, but only one result is stored.
        /// </summary>
        public static TSection Settings => LazyInitializer.EnsureInitialized(ref settings, GetSettings);

        private static TSection GetSettings()
        {
            var count = AllSettings.Count();

            switch (count)
            {
                // With no sections collected, loading is run again and the exception it reports is
                // thrown.
                case 0:
                    TryGetAllSettings(out _, out var exception);
                    throw exception;

                case 1:
                    return AllSettings.First();

                // Copies are merged in AllSettings order: main section, then bypass file, then
                // sub-configurations. A property is copied only while the merged value is still
                // empty or the same object as the declared default, and only if the copy's value
                // is non-empty. So a collection such as SubConfigurations is taken from the first
                // copy that has items.
                default:
                    TSection result = new TSection();
                    foreach (TSection section in AllSettings)
                    {
                        foreach (ConfigurationProperty property in result.Properties)
                        {
                            var sectionPropertyValue = section[property.Name];
                            var defaultPropertyValue = result[property.Name];

                            if ((IsEmpty(defaultPropertyValue) || defaultPropertyValue == property.DefaultValue) && !IsEmpty(sectionPropertyValue))
                            {
                                result[property.Name] = sectionPropertyValue;
                            }
                        }
                    }
                    return result;
            }
        }

        /// <summary>
        /// A string is IEnumerable too, so "" counts as empty while "x" does not.
        /// </summary>
        private static bool IsEmpty(object value)
        {
            if (value == null) return true;

            return value is IEnumerable items && !items.OfType<object>().Any();
        }

        public static IEnumerable<TSection> AllSettings => LazyInitializer.EnsureInitialized(ref allSettings, GetAllSettings);

        /// <summary>
        /// The next access of Settings, AllSettings or IsAvailable reloads from the configuration
        /// files.
        /// </summary>
        public static void ResetAll()
        {
            allSettings = null;
            settings = null;
        }

        private static IList<TSection> GetAllSettings()
        {
            if (!TryGetAllSettings(out var sections, out var exception)) throw exception;

            return sections;
        }

        private static bool TryGetAllSettings([NotNullWhen(true)] out IList<TSection> sections, [NotNullWhen(false)] out Exception exception)
        {
            sections = new List<TSection>();
            exception = null;

            // Builds the section name from the type name. For example,
            // JaltaliaClientConfigurationSection becomes "jaltaliaClient".
            string name = typeof(TSection).Name;
            if (name.EndsWith(nameof(ConfigurationSection), StringComparison.Ordinal))
            {
                name = name.Remove(name.Length - nameof(ConfigurationSection).Length);
            }
            name = char.ToLower(name[0], CultureInfo.InvariantCulture) + name.Substring(1);

            TSection section = (TSection)ConfigurationManager.GetSection(name);
            // When the application configuration lacks the section, the main assembly's own
            // .config file is tried next. A failure there returns its exception at once.
            if (section == null && !TryGetSubConfiguration(EnvironmentHelper.MainAssembly.Location + ".config", name, out section, out exception)) return false;
            if (section == null)
            {
                exception = new ConfigurationErrorsException(JaltaliaErrors.ConfigurationSectionNotFound.FormatWith(name));
                return false;
            }

            // The section object is collected only when it actually appeared in the file, but its
            // bypass and sub-configuration settings are still followed.
            if (section.ElementInformation.IsPresent) sections.Add(section);

            // The bypass file's copy is added after the main one. A missing section in that file
            // aborts the whole load.
            if (!section.BypassForConfiguration.IsNullOrEmpty())
            {
                if (!TryGetSubConfiguration(section.BypassForConfiguration, name, out var bypassSection, out exception)) return false;
                sections.Add(bypassSection);
            }

            // Sub-configuration names are file paths taken in order. Files that do not exist are
            // skipped, but an existing file without the section fails the whole load.
            foreach (string subConfigurationFilename in section.SubConfigurations.Select(config => config.Name).Where(File.Exists))
            {
                if (!TryGetSubConfiguration(subConfigurationFilename, name, out var subSection, out exception)) return false;
                sections.Add(subSection);
            }

            return true;
        }

        private static bool TryGetSubConfiguration(string subConfigurationFilename, string sectionName, [NotNullWhen(true)] out TSection section, [NotNullWhen(false)] out Exception exception)
        {
            // The mapped file map opens only the given file as an executable configuration,
            // independent of the running application's own file.
            System.Configuration.Configuration cfg = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = subConfigurationFilename }, ConfigurationUserLevel.None);

            section = (TSection)cfg.GetSection(sectionName);
            if (section == null)
            {
                exception = new ConfigurationErrorsException(JaltaliaErrors.ConfigurationSectionNotFound.FormatWith(sectionName, subConfigurationFilename));
                return false;
            }

            exception = null;
            return true;
        }

        public static bool IsAvailable
        {
            get
            {
                if (allSettings == null)
                {
                    // Filled in a local first: another thread must not see the list while it is still empty.
                    var available = TryGetAllSettings(out var sections, out _);
                    allSettings = sections;
                    return available;
                }
                else
                {
                    // Once the cache is filled, by this probe or by AllSettings, availability
                    // depends only on whether the cached list has entries, and nothing is loaded
                    // again.
                    return allSettings.Count > 0;
                }
            }
        }

        protected new object this[string propertyName]
        {
            get => base[propertyName];
            set
            {
                // Trailing whitespace is stripped from strings so padded attribute values compare
                // and merge cleanly.
                if (value is string s) value = s.TrimEnd();
                base[propertyName] = value;
            }
        }

        /// <summary>
        /// Path of an extra configuration file whose copy of this section is loaded right after
        /// this one.
        /// </summary>
        [ConfigurationProperty(sBypassForConfiguration)]
        public string BypassForConfiguration
        {
            get => (string)this[sBypassForConfiguration];
            set => this[sBypassForConfiguration] = value;
        }

        /// <summary>
        /// Each entry's name is a file path searched for another copy of this section.
        /// </summary>
        [ConfigurationProperty(sSubConfigurations)]
        public SubConfigurationElementCollection SubConfigurations => (SubConfigurationElementCollection)this[sSubConfigurations];
    }
}
