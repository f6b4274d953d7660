/*
 * Installs a service described by a typed settings section. The constructor adds a process
 * installer and a service installer set to automatic, delayed start. Before installation, the
 * service account is chosen from command-line credentials. After installation, performance
 * counters in the main assembly are registered and failure-recovery actions are set. Execute is
 * the console entry point: it rewrites slash switches to dashes and hands them to the managed
 * install helper.
 */
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Jaltalia.Annotations;
using Jaltalia.Configuration;
using Jaltalia.Diagnostics;
using JetBrains.Annotations;

namespace Jaltalia.ServiceProcess
{
    [PublicAPI]
    public abstract class JaltaliaServiceInstallerBase<TConfigSection> : Installer
        where TConfigSection : JaltaliaWindowsServiceConfigurationSectionBase<TConfigSection>, new()
    {
        protected JaltaliaServiceInstallerBase()
        {
            var settings = JaltaliaConfigurationSectionBase<TConfigSection>.Settings;
            var processInstaller = new ServiceProcessInstaller();
            var serviceInstaller = new ServiceInstaller
            {
                ServiceName = settings.ServiceName,
                DisplayName = settings.DisplayName,
                Description = settings.Description,
                StartType = ServiceStartMode.Automatic,
                DelayedAutoStart = true,
            };
            // SetServiceAccount looks for the process installer among these children and throws if
            // it is absent. SetRecoverySettings takes the service names from the service
            // installers added here.
            Installers.AddRange(new Installer[] { processInstaller, serviceInstaller });
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            // Set before base processing, so the account is in place when the child installers
            // run.
            this.SetServiceAccount();

            base.OnBeforeInstall(savedState);
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);

            this.InstallPerformanceCounters();
            ChangeRecoverySettings();
        }

        protected virtual void InstallPerformanceCounters()
        {
            InstallPerformanceCounters(EnvironmentHelper.MainAssembly);
        }

        /// <summary>
        /// Registers every category the attribute declares in the assembly, printing each category
        /// name and then the total to the console.
        /// </summary>
        protected static void InstallPerformanceCounters(Assembly assembly)
        {
            System.Console.WriteLine(LogMessages.InstallingPerformanceCounters.FormatWith(assembly));
            IList<JaltaliaPerformanceCategoryAttribute> categories = JaltaliaPerformanceCategoryAttribute.RegisterCategories(assembly);
            foreach (JaltaliaPerformanceCategoryAttribute category in categories)
            {
                System.Console.WriteLine(category.CategoryName);
            }
            System.Console.WriteLine(LogMessages.PerformanceCountersInstalled.FormatWith(categories.Count));
        }

        protected virtual void ChangeRecoverySettings()
        {
            this.SetRecoverySettings();
        }

        /// <summary>
        /// Returns an empty array for null or empty input. Otherwise each argument starting with
        /// "/" has that slash replaced by "-", and "-LogToConsole=true" is appended. For example,
        /// {"app.exe","/install"} becomes {"app.exe","-install","-LogToConsole=true"}.
        /// </summary>
        public static string[] AddParameters(IEnumerable<string> args)
        {
            return args?.Any() == true
                ? args.Select(arg => arg.IsNullOrEmpty() || !arg.StartsWith("/", System.StringComparison.Ordinal) ? arg : '-' + arg.Substring(1)).Concat("-LogToConsole=true").ToArray()
                : System.Array.Empty<string>();
        }

        public static void Execute()
        {
            EnvironmentHelper.ApplicationName.GetHashCode(System.StringComparison.Ordinal);
            System.Console.Write(ServiceProcessMessages.IsInstalling);

            var args = AddParameters(System.Environment.GetCommandLineArgs());
            ServiceExtensions.PrintCommandLineParameters(args);

            try
            {
                // Failures are printed with the full exception text and not rethrown.
                ManagedInstallerClass.InstallHelper(args);
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine(exception.ToString(true));
            }
        }
    }
}
