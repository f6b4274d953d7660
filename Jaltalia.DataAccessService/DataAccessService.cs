using Jaltalia.Data.Server;
using Jaltalia.ServiceModel;
using Jaltalia.ServiceProcess;

namespace Jaltalia.DataAccessService
{
    /// <summary>
    /// Hosts the services of the program's configuration (JaltaliaServerManager) while it runs.
    /// </summary>
    public sealed class DataAccessService : JaltaliaServiceBase<DataAccessServiceConfigurationSection>
    {
        private WcfServiceHostManager hostManager;

        // The hosts answer on their own threads, so there is nothing to poll.
        protected override bool ShouldRunInSeparateThread => false;

        protected override void OnStart(string[] args)
        {
            base.OnStart(args);
            // WcfServiceHostManager looks for the configured service types in the loaded
            // assemblies only.
            Logger.InfoFormat("Opening the hosts of {0}", typeof(JaltaliaServerManager).Assembly);
            hostManager = new WcfServiceHostManager();
        }

        protected override void OnStop()
        {
            hostManager?.Dispose();
            hostManager = null;
            DbServerPoolManager.Shutdown();
            CdcManager.Flush();
            CdcManager.Cleanup();
            // Stops the shared workers and queues.
            base.OnStop();
        }

        internal void StartDirect(string[] args) => OnStart(args);

        internal void StopDirect() => OnStop();
    }
}
