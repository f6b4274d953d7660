using System;
using System.Configuration;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Configuration.DataAccessServer
{
	/// <summary>
	/// JALTALIA server configuration section. See JALTALIA specification for a description of this
	/// section.
	/// </summary>
	public sealed class JaltaliaServerConfigurationSection : JaltaliaConfigurationSectionBase<JaltaliaServerConfigurationSection>
	{
		/// <summary>
		/// Used only as the prefix of the setting name in the lock manager error message.
		/// </summary>
		private const string sSectionName = "jaltaliaServer.";
		private const string sApplicationGroups = "applicationGroups";
		private const string sDatabases = "databases";
		private const string sCdcProviders = "cdcProviders";
		private const string sDeploymentApplications = "deploymentApplications";
		private const string sSystemKind = "systemKind";
		private const string sTypeForLockManager = "typeForLockManager";
		private const string sArchives = "archives";
		private const string sLogonDomains = "logonDomains";
		private const string sFatalOracleErrors = "fatalOracleErrors";
		private const string sWcfMaxDuration = "wcfMaxDuration";
		private const string sSqlDurationThreshold = "sqlDurationThreshold";
		private const string sSqlDurationExcludedTables = "sqlDurationExcludedTables";
		private const string sMaxParameterLengthForLogging = "maxParameterLengthForLogging";

		/// <summary>
		/// The constructor will add the metaTableCacheTime value to the <see cref="JaltaliaConfigurationSectionBase{T}.Properties" /> property.
		/// </summary>
		public JaltaliaServerConfigurationSection()
		{
			// metaTableCacheTime is added by hand instead of by attribute, so it defaults to 10
			// minutes.
			Properties.Add(metaTableCacheTime);
		}

		/// <summary>
		/// A collection of application groups.
		/// </summary>
		[ConfigurationProperty(sApplicationGroups)]
		public ApplicationGroupConfigurationElementCollection ApplicationGroups
		{
			get { return (ApplicationGroupConfigurationElementCollection)this[sApplicationGroups]; }
		}

		/// <summary>
		/// List of databases available to the server. Please see <see cref="DatabaseConfigurationElementCollection" />
		/// for more details about the databases element itself.
		/// </summary>
		[ConfigurationProperty(sDatabases)]
		public DatabaseConfigurationElementCollection Databases
		{
			get { return (DatabaseConfigurationElementCollection)this[sDatabases]; }
		}

		/// <summary>
		/// List of CDC providers. This element is only required if CDC is used for the cockpit.
		/// </summary>
		[ConfigurationProperty(sCdcProviders)]
		public CdcProviderConfigurationElementCollection CdcProviders
		{
			get { return (CdcProviderConfigurationElementCollection)this[sCdcProviders]; }
		}

		/// <summary>
		/// A list of applications for deployment.
		/// </summary>
		[ConfigurationProperty(sDeploymentApplications)]
		public DeploymentApplicationConfigurationElementCollection DeploymentApplications
		{
			get { return (DeploymentApplicationConfigurationElementCollection)this[sDeploymentApplications]; }
		}

		/// <summary>
		/// A list of archives.
		/// </summary>
		[ConfigurationProperty(sArchives)]
		public ArchiveConfigurationElementCollection Archives
		{
			get { return (ArchiveConfigurationElementCollection)this[sArchives]; }
		}

		/// <summary>
		/// A list of logon domains that each contain a list of logon servers. Each logon server will be checked against
		/// LDAP.
		/// </summary>
		[ConfigurationProperty(sLogonDomains)]
		public LogonDomainConfigurationElementCollection LogonDomains
		{
			get { return (LogonDomainConfigurationElementCollection)this[sLogonDomains]; }
		}

		/// <summary>
		/// A list of fatal Oracle exceptions.
		/// </summary>
		[ConfigurationProperty(sFatalOracleErrors)]
		public FatalOracleErrorConfigurationElementCollection FatalOracleErrors
		{
			get { return (FatalOracleErrorConfigurationElementCollection)this[sFatalOracleErrors]; }
		}

		/// <summary>
		/// Nullable, so an absent attribute reads as null.
		/// </summary>
		[ConfigurationProperty(sSystemKind)]
		public SystemKind? SystemKind
		{
			get { return (SystemKind?)this[sSystemKind]; }
			set { this[sSystemKind] = value; }
		}

		/// <summary>
		/// Assembly-qualified type name read by CreateLockManager.
		/// </summary>
		[ConfigurationProperty(sTypeForLockManager)]
		public string TypeForLockManager
		{
			get { return (string)this[sTypeForLockManager]; }
			set { this[sTypeForLockManager] = value; }
		}

		/// <summary>
		/// Time (in seconds) for the maximum duration of a WCF call.
		/// </summary>
		[ConfigurationProperty(sWcfMaxDuration)]
		public int WcfMaxDuration
		{
			// No default is declared, so an absent attribute reads as 0.
			get { return (int)this[sWcfMaxDuration]; }
		}

		/// <summary>
		/// Maximum length of a SQL parameter that is logged. Values larger will be truncated. Default is 1024 characters.
		/// </summary>
		[ConfigurationProperty(sMaxParameterLengthForLogging, DefaultValue = 1024)]
		public int MaxParameterLengthForLogging
		{
			get { return (int)this[sMaxParameterLengthForLogging]; }
		}

		/// <summary>
		/// Duration of a SQL command that should be logged.
		/// </summary>
		[ConfigurationProperty(sSqlDurationThreshold)]
		public int? SqlDurationThreshold
		{
			get { return (int?)this[sSqlDurationThreshold]; }
		}

		/// <summary>
		/// If the <see cref="SqlDurationThreshold" /> is exceeded, try to find a table in the SQL
		/// string and log its size unless the table name is part of the
		/// <see cref="SqlDurationExcludedTables" />. This is (probably) only required for
		/// Oracle.
		/// </summary>
		[ConfigurationProperty(sSqlDurationExcludedTables)]
		public string SqlDurationExcludedTables
		{
			get { return (string)this[sSqlDurationExcludedTables]; }
		}

		/// <summary>
		/// Defaults to 10 minutes when not configured.
		/// </summary>
		public TimeSpan MetaTableCacheTime
		{
			get { return (TimeSpan)base[metaTableCacheTime]; }
			set { base[metaTableCacheTime] = value; }
		}

		private static readonly ConfigurationProperty metaTableCacheTime = new ConfigurationProperty("metaTableCacheTime", typeof(TimeSpan), TimeSpan.FromMinutes(10));

		/// <summary>
		/// Creates the lock manager from TypeForLockManager; the type needs a public parameterless
		/// constructor.
		/// </summary>
		public object CreateLockManager()
		{
			var typeName = TypeForLockManager;
			Type lockManagerImplementation = null;
			// throwOnError is false, so an unknown type name gives null and leads to the
			// configuration error below instead of a type load error.
			if (!typeName.IsNullOrEmpty())
				lockManagerImplementation = Type.GetType(TypeForLockManager, false);

			// An empty name and an unresolved type both end here and report the configured value.
			if (lockManagerImplementation == null)
				throw new ConfigurationErrorsException(JaltaliaErrors.ConfigurationElementIsInvalid.FormatWith(sSectionName + sTypeForLockManager, typeName));

			return Activator.CreateInstance(lockManagerImplementation);
		}
	}
}
