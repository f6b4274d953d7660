using System;
using System.IO;
using System.Linq;
using Jaltalia.Data;
using Jaltalia.Diagnostics;

namespace Jaltalia.Windows.Forms.Deployment
{
    /// <summary>
    /// Entry point for the self-update that runs at program start.
    /// </summary>
    public static class JaltaliaDeployment
    {
        /// <summary>
        /// Both locations are derived from the main assembly's folder and computed only once, on
        /// first use.
        /// </summary>
        static readonly Lazy<DirectoryInfo> baseDirectory = new Lazy<DirectoryInfo>(() => new DirectoryInfo(Path.GetDirectoryName(EnvironmentHelper.MainAssembly.Location)));
        static readonly Lazy<FileInfo> defaultApplicationLocation = new Lazy<FileInfo>(() => new FileInfo(Path.Combine(Path.GetDirectoryName(EnvironmentHelper.MainAssembly.Location), EnvironmentHelper.ApplicationName + ".exe")));
        const string forcedUpdateSwitch = "/update";
        const string skipUpdateSwitch = "/skipupdate";

        public static DirectoryInfo BaseDirectory => baseDirectory.Value;

        public static FileInfo DefaultApplicationLocation => defaultApplicationLocation.Value;

        public static void Update(
            Action<Exception, Action<Exception>> handleUpdateError = null, 
            string applicationLocation = null,
            bool shouldCompressFiles = true)
        {
            if (CanUpdate)
            {
                // Without an explicit location the default is "<ApplicationName>.exe" next to the
                // main assembly.
                applicationLocation = applicationLocation ?? defaultApplicationLocation.Value.FullName;

                // Execute normally ends the process after updating, so disposal here only runs
                // when nothing was updated or an error was handled.
                using (var updater = CreateApplicationUpdate(handleUpdateError, applicationLocation, shouldCompressFiles))
                {
                    updater.Execute();
                }
            }
        }

        /// <summary>
        /// true if the Update will be executed:
        ///  - yes, if we are the forced update exe.
        ///  - yes, if we are not the debugger, profiler, or citrix session and the update is not skipped.
        /// </summary>
        public static bool CanUpdate => IsForcedUpdate || !(EnvironmentHelper.IsDebuggerPresent || EnvironmentHelper.IsProfilerAttached || EnvironmentHelper.IsCitrixSession || ShouldSkipUpdate);

        /// <summary>
        /// true if we are the forced update exe.
        /// </summary>
        public static bool IsForcedUpdate => Environment.GetCommandLineArgs().Any(argument => StringComparer.OrdinalIgnoreCase.Equals(argument, forcedUpdateSwitch));

        /// <summary>
        /// true if the skip update switch was passed on the command line of a non-development system.
        /// </summary>
        public static bool ShouldSkipUpdate => JaltaliaConnection.SystemKind != Data.Interfaces.SystemKind.Dev && Environment.GetCommandLineArgs().Any(argument => StringComparer.OrdinalIgnoreCase.Equals(argument, skipUpdateSwitch));

        /// <summary>
        /// get the interactive or silent application update, depending on forced or not
        /// </summary>
        private static ApplicationUpdateBase CreateApplicationUpdate(Action<Exception, Action<Exception>> handleUpdateError, string applicationLocation, bool shouldCompressFiles)
            => IsForcedUpdate
            ? new SilentApplicationUpdate(shouldCompressFiles)
            : (ApplicationUpdateBase)new InteractiveApplicationUpdate(handleUpdateError, applicationLocation, shouldCompressFiles);
    }
}
