using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Diagnostics
{
    /// <summary>Monitors the state of an application and supports a restart after a busy period.</summary>
    public abstract class ApplicationMonitorBase
    {
        [SuppressMessage("Style", "KR1017:JaltaliaLog fields should be static and readonly.", 
                         Justification = "<Pending>")]
        readonly JaltaliaLog logger ;
        readonly string applicationFilePath;
        readonly string applicationName;
        readonly TimeSpan gracePeriod;
        DateTime lastRestart;
        readonly object ensureApplicationRunningLock = new object();

        /// <exception cref="FileNotFoundException">If the specified file is not found.</exception>
        protected ApplicationMonitorBase(string applicationFilePath, int gracePeriod)
        {
            // The existence check runs on the expanded path, and that expanded path is the one
            // stored.
            applicationFilePath = Environment.ExpandEnvironmentVariables(applicationFilePath);
            if(!File.Exists(applicationFilePath))
                throw new FileNotFoundException(applicationFilePath);

            this.applicationFilePath = applicationFilePath;
            // The file name without extension doubles as the process name used for the kill on
            // restart.
            applicationName = Path.GetFileNameWithoutExtension(applicationFilePath);
            this.gracePeriod = TimeSpan.FromSeconds(gracePeriod);
            logger = new JaltaliaLog(typeof(ApplicationMonitorBase).ToString() + " - " + applicationName);
        }

        /// <summary>Checks the state of the application and performs an restart if necessary.</summary>
        /// <remarks>
        /// <para>
        /// Uses a lock to ensure that only one restart will performed.
        /// </para>
        /// </remarks>
        [SecurityCritical]
        public void EnsureApplicationRunning()
        {
            lock(ensureApplicationRunningLock)
            {
                // A newly built monitor has lastRestart at DateTime.MinValue, so the first check
                // is never held back. Health is not queried while the grace period is running.
                if(lastRestart.Add(gracePeriod) < EnvironmentHelper.Now && !IsApplicationHealthy())
                {
                    RestartProcess(applicationFilePath);
                    // The time is set only after a successful restart; if the restart throws, the
                    // next call may try again straight away.
                    lastRestart = EnvironmentHelper.Now;
                    logger.Warn(applicationName + " restarted");
                }
            }
        }

        protected abstract bool IsApplicationHealthy();

        /// <summary>Basic process restart implementation.</summary>
        /// <exception cref="FileNotFoundException">If the specified file is not found.</exception>
        public static void RestartProcess(string filePath)
        {
            filePath = Environment.ExpandEnvironmentVariables(filePath);
            if(!File.Exists(filePath))
                throw new FileNotFoundException(filePath);

            // Kills every process with that name before starting a new one, and the handle of the
            // new process is released at once.
            ProcessHelper.KillProcess(Path.GetFileNameWithoutExtension(filePath));
            Process.Start(filePath).Dispose();
        }
    }
}
