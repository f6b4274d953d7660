/*
 * Reads application settings by name from a static cache that every caller shares and that is
 * loaded on first use. Reading either the settings or File fills both fields. Loading starts from
 * the app domain's configuration file. If that file holds no app settings, loading tries the main
 * assembly's location plus ".config" and copies those settings into a new collection. The typed
 * getters build on the string getter and treat null and empty values as absent.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using Jaltalia.Diagnostics;
using Jaltalia.Serialization;

namespace Jaltalia.Configuration
{
	public static class ConfigurationHelper
	{
		private static FileInfo file;

		private static NameValueCollection appSettings;

		public static FileInfo File
		{
			get
			{
				if (file == null)
				{
					// Reading AppSettings is what assigns file, so the result is discarded and
					// only that side effect is kept.
					_ = AppSettings;
				}
				return file;
			}
		}

		/// <exception cref="ArgumentNullException">When name is null or empty.</exception>
		public static string Get(string name)
		{
			if (name.IsNullOrEmpty())
				throw new ArgumentNullException(nameof(name));
			return AppSettings[name];
		}

		/// <exception cref="ArgumentNullException">When name is null or empty.</exception>
		public static string Get(string name, string defaultValue)
		{
			var value = Get(name);
			// An empty value counts as unset, so it also yields defaultValue.
			return value.IsNullOrEmpty() ? defaultValue : value;
		}

		/// <exception cref="ArgumentNullException">When name is null or empty.</exception>
		public static T? Get<T>(string name) where T : struct
		{
			var value = Get(name);
			// Null or empty values return null and never reach the converter. For example, a key
			// set to "" read with Get<int> gives null.
			return value.IsNullOrEmpty() ? (T?)null : StringConvert.ToValue<T>(value);
		}

		/// <exception cref="ArgumentNullException">When name is null or empty.</exception>
		public static T Get<T>(string name, T defaultValue) where T : struct
		{
			return Get<T>(name).GetValueOrDefault(defaultValue);
		}

		private static NameValueCollection AppSettings
		{
			get
			{
				if (appSettings != null)
				{
					return appSettings;
				}
				// The app domain's file is recorded first. It remains the reported File unless the
				// fallback below finds settings.
				file = new FileInfo(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
				var keyValues = ConfigurationManager.AppSettings;
				// The executable's own config file is tried only when the default source has no
				// entries.
				if (keyValues.Count == 0)
				{
					var map = new ExeConfigurationFileMap
					{
						ExeConfigFilename = EnvironmentHelper.MainAssembly.Location + ".config",
					};
					var configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
					var exeKeyValues = configuration.AppSettings?.Settings;
					if (exeKeyValues?.Count > 0)
					{
						keyValues = new NameValueCollection(exeKeyValues.Count);
						foreach (var key in exeKeyValues.AllKeys)
						{
							// The value is copied, or null is kept where the indexer returns no
							// element, so the cache is a plain NameValueCollection on both paths.
							keyValues.Add(key, exeKeyValues[key] == null ? null : exeKeyValues[key].Value);
						}
						file = new FileInfo(map.ExeConfigFilename);
					}
				}
				// The cache is assigned even when both sources are empty, so later calls never
				// reload.
				return appSettings = keyValues;
			}
		}
	}
}
