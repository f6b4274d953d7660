/*
 * Entry point that sets the working folder, hands the shared service base its system-kind and
 * mailer factories, then installs or uninstalls the service, runs it as a console program, or runs
 * it under the service control manager, depending on ServiceExtensions.ServiceAction.
 */
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Mail;
using Jaltalia.ServiceProcess;

[assembly: InternalsVisibleTo("Jaltalia.DataAccessService.Tests")]

namespace Jaltalia.DataAccessService
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // A service starts in the system folder; the configured archive and deployment folders
            // are relative to the program's folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Both are passed as lambdas, so the configuration is read and the mailer created only
            // when the base invokes them, not here.
            JaltaliaServiceBase.Initialize(() => JaltaliaServerConfigurationSection.Settings.SystemKind.GetValueOrDefault(), () => new SmtpMailer());

            switch (ServiceExtensions.ServiceAction)
            {
                case ServiceAction.Install:
                case ServiceAction.Uninstall:
                    // Install and Uninstall go through the same Execute call, which takes no
                    // argument.
                    DataAccessServiceInstaller.Execute();
                    break;

                case ServiceAction.ExecuteDirect:
                    // Console mode: StartDirect and StopDirect call the protected OnStart and
                    // OnStop, so the same start and stop steps run as under the service manager,
                    // and the using disposes the service after it is stopped.
                    using (var service = new DataAccessService())
                    {
                        service.StartDirect(args);
                        Console.WriteLine("{0} is running; press Enter to stop.", service.ServiceName);
                        Console.ReadLine();
                        service.StopDirect();
                    }
                    break;

                default:
                    // Any other action hands a new service to ServiceBase.Run, which blocks until
                    // the service control manager stops it.
                    ServiceBase.Run(new DataAccessService());
                    break;
            }
        }
    }
}
