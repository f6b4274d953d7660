/*
 * Helpers for service processes. They pick the run mode from command-line switches, print
 * arguments with passwords masked, and extend installers to set the service account from USERNAME
 * and PASSWORD arguments and to configure failure recovery through sc.exe. The mode is computed
 * from the process command line on first read and cached in a static field.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceProcess;

namespace Jaltalia.ServiceProcess
{
    public static class ServiceExtensions
    {
        /// <summary>
        /// Null until computed; after that it only changes if DetermineServiceAction runs again.
        /// </summary>
        private static ServiceAction? serviceAction;

        public static ServiceAction ServiceAction
        {
            get
            {
                if (!serviceAction.HasValue)
                {
                    DetermineServiceAction(Environment.GetCommandLineArgs());
                }

                return serviceAction.Value;
            }
        }

        public static bool IsInstallOrUninstall => ServiceAction is ServiceAction.Install or ServiceAction.Uninstall;

        public static bool IsExecuteDirect => ServiceAction == ServiceAction.ExecuteDirect;

        /// <summary>
        /// Defaults to Run. The first argument starting with "/" or "-" whose remainder parses
        /// case-insensitively as a ServiceAction name wins, so {"-LogToConsole=true","/Install"}
        /// gives Install.
        /// </summary>
        internal static void DetermineServiceAction(IEnumerable<string> args)
        {
            serviceAction = ServiceAction.Run;
            if (args == null)
            {
                return;
            }

            var action = ServiceAction.Run;
            // Each TryParse overwrites action, and Any stops at the first success, so action holds
            // that match.
            if (args.Where(arg => arg.StartsWith("/", StringComparison.Ordinal) || arg.StartsWith("-", StringComparison.Ordinal)).Any(arg => Enum.TryParse(arg[1..], true, out action)))
            {
                serviceAction = action;
            }
        }

        /// <summary>
        /// Writes each argument followed by a space. Arguments starting with /PASSWORD= or
        /// -PASSWORD= keep only the ten-character switch before asterisks. A null array prints
        /// nothing.
        /// </summary>
        public static void PrintCommandLineParameters(string[] args)
        {
            if (args == null)
            {
                return;
            }

            foreach (var arg in args)
            {
                Console.Write(arg.StartsWith("/PASSWORD=", StringComparison.OrdinalIgnoreCase) || arg.StartsWith("-PASSWORD=", StringComparison.OrdinalIgnoreCase) ? arg.Left(10) + "******** " : arg + " ");
            }
        }

        /// <summary>
        /// Uses a user account only when both USERNAME and PASSWORD arguments with values are
        /// present; otherwise it uses NetworkService with cleared credentials. Throws when the
        /// installer's parent is not an AssemblyInstaller or when it has no ServiceProcessInstaller
        /// child.
        /// </summary>
        public static void SetServiceAccount(this Installer installer)
        {
            if (installer == null)
            {
                throw new ArgumentNullException(nameof(installer));
            }

            var serviceProcessInstaller = installer.GetServiceProcessInstaller();
            if (TryGetServiceCredentials(installer.GetParent().CommandLine, out var username, out var password))
            {
                serviceProcessInstaller.Account = ServiceAccount.User;
                serviceProcessInstaller.Username = username;
                serviceProcessInstaller.Password = password;
            }
            else
            {
                serviceProcessInstaller.Account = ServiceAccount.NetworkService;
                serviceProcessInstaller.Username = null;
                serviceProcessInstaller.Password = null;
            }
        }

        /// <summary>
        /// Each key matches the first argument starting with it, case-insensitively, so
        /// "username=svc" yields "svc". A key followed by nothing, by "=" alone, or by any
        /// character other than "=" throws.
        /// </summary>
        internal static bool TryGetServiceCredentials(string[] commandLine, [NotNullWhen(true), MaybeNullWhen(false)] out string username, [NotNullWhen(true), MaybeNullWhen(false)] out string password)
        {
            bool Try(string key, out string value)
            {
                // A null command line or no matching argument returns false without throwing.
                value = commandLine?.FirstOrDefault(arg => arg.StartsWith(key, StringComparison.OrdinalIgnoreCase));
                if (value.IsNullOrEmpty())
                {
                    return false;
                }

                value = value[key.Length..];
                if (value.Length <= 1 || value[0] != '=')
                {
                    throw new InvalidOperationException(JaltaliaErrors.MissingValueForCommandLineParameter.FormatWith(key));
                }

                value = value[1..];

                return !value.IsNullOrEmpty();
            }

            password = null;

            // Because && short-circuits, PASSWORD is only read after USERNAME succeeds; password
            // is preset to null for the case where it is not read.
            return Try("USERNAME", out username) && Try("PASSWORD", out password);
        }

        /// <summary>
        /// For each service installer child, runs sc.exe failure with three restart actions 60000
        /// ms apart and a failure-count reset after 3600 seconds, waiting for each run to exit.
        /// Quotes are removed from the name because it is placed inside quotes.
        /// </summary>
        public static void SetRecoverySettings(this Installer installer)
        {
            if (installer == null)
            {
                throw new ArgumentNullException(nameof(installer));
            }

            foreach (var serviceName in installer.GetServiceInstallers().Select(service => service.ServiceName))
            {
                using (var process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = "sc.exe",
                        Arguments = "failure \"{0}\" actions= restart/60000/restart/60000/restart/60000 reset= 3600".FormatWith(serviceName?.Replace("\"", string.Empty)),
                        UseShellExecute = true,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                    };
                    process.Start();
                    process.WaitForExit();
                }
            }
        }

        /// <summary>
        /// The parent must be an AssemblyInstaller, because its CommandLine supplies the
        /// credentials.
        /// </summary>
        private static AssemblyInstaller GetParent(this Installer installer)
        {
            return installer.Parent switch
            {
                AssemblyInstaller assemblyInstaller => assemblyInstaller,
                _ => throw new InvalidOperationException(ServiceProcessErrors.SetServiceAccountRequiresServiceInstallation)
            };
        }

        private static ServiceProcessInstaller GetServiceProcessInstaller(this Installer installer)
        {
            return installer.Installers.OfType<ServiceProcessInstaller>().FirstOrDefault() ?? throw new InvalidOperationException(ServiceProcessErrors.ServiceProcessInstallerNotFound);
        }

        private static IEnumerable<ServiceInstaller> GetServiceInstallers(this Installer installer)
        {
            return installer.Installers.OfType<ServiceInstaller>();
        }
    }
}
