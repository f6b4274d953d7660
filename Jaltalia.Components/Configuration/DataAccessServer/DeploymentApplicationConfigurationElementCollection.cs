/*
 * Collection of deployment applications that carries a reActivate path attribute, exposed as a
 * lazily built deployment file entry. It also offers a static lookup of an application's source
 * folder.
 */
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Configuration.DataAccessServer
{
	public sealed class DeploymentApplicationConfigurationElementCollection : JaltaliaConfigurationElementCollection<DeploymentApplicationConfigurationElement>
	{
		private const string sReActivate = "reActivate";

		[ConfigurationProperty(sReActivate)]
		public string ReActivate
		{
			get { return (string)this[sReActivate]; }
			set { this[sReActivate] = value; }
		}

		public static string GetFolder(string applicationName)
		{
			// Reads only the current Settings section; First throws when no deployment application
			// has this name.
			return JaltaliaConfigurationSectionBase<JaltaliaServerConfigurationSection>.Settings.DeploymentApplications.Cast<DeploymentApplicationConfigurationElement>().Where(app => app.Name == applicationName).Select(app => app.Folder).First();
		}

		public JaltaliaDeploymentFileInfo ReActivateExe
		{
			// Created on first access, using the file-name part of the path as its name; later
			// changes to ReActivate do not rebuild it.
			get { return LazyInitializer.EnsureInitialized(ref reActivateExecutable, () => new JaltaliaDeploymentFileInfo(Path.GetFileName(ReActivate), ReActivate)); }
		}

		public override bool IsReadOnly()
		{
			return false;
		}

		private JaltaliaDeploymentFileInfo reActivateExecutable;
	}
}
