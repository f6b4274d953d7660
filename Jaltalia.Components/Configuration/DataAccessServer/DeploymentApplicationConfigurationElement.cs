using System.Configuration;

namespace Jaltalia.Configuration.DataAccessServer
{
	/// <summary>
	/// Define an application that can be deployed. This element also defines a name attribute and
	/// therefore identifies this application when deploying.
	/// </summary>
	public sealed class DeploymentApplicationConfigurationElement : JaltaliaConfigurationElementBase
	{
		private const string sFolder = "folder";
		private const string sDependencies = "dependencies";

		/// <summary>
		/// The base folder that should be used as source root.
		/// </summary>
		[ConfigurationProperty(sFolder, IsRequired = true)]
		public string Folder
		{
			get { return (string)this[sFolder]; }
			set { this[sFolder] = value; }
		}

		/// <summary>
		/// A list of additional dependencies (files and folders). The names of the elements should
		/// refer to a path relative to the folder.
		/// </summary>
		[ConfigurationProperty(sDependencies)]
		public DeploymentDependencyConfigurationElementCollection Dependencies
		{
			get { return (DeploymentDependencyConfigurationElementCollection)this[sDependencies]; }
		}
	}
}
