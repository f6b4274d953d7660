using System.IO;

namespace Jaltalia.Diagnostics
{
    /// <summary>
    /// Provides the ability to write a minidump for the current process using
    /// SysInternals ProcDump.exe.
    /// </summary>
    public readonly struct ProcessDumper
    {
        private readonly string? procDumpPath;
        private readonly string dumpDirectory;

        private ProcessDumper(string? procDumpPath, string? dumpDirectory)
        {
            this.procDumpPath = procDumpPath;
            // A null directory falls back to the user's temp folder.
            this.dumpDirectory = dumpDirectory ?? Path.GetTempPath();
        }

        /// <summary>
        /// Creates a <see cref="ProcessDumper"/> with the specified path to ProcDump.exe.
        /// </summary>
        /// <param name="procDumpPath">The path to ProcDump.exe.</param>
        /// <param name="dumpDirectory">The directory to save the dump in.</param>
        /// <returns>
        /// The newly created <see cref="ProcessDumper"/>.
        /// </returns>
        public static ProcessDumper Create(
            string? procDumpPath    = @"C:\Program Files\SysInternals\procdump.exe",
            string? dumpDirectory   = null)
        {
            return new ProcessDumper(procDumpPath, dumpDirectory);
        }

        /// <summary>
        /// Gets a value indicating whether the current setup is valid for execution
        /// of <see cref="Execute"/>.
        /// </summary>
        public bool IsValid => this.procDumpPath != null;

        /// <summary>
        /// Executes ProcDump.exe to write a minidump and waits for the process to finish.
        /// </summary>
        /// <returns>
        /// The name of the dump file.
        /// </returns>
        public FileInfo Execute()
        {
            int currentId = EnvironmentHelper.CurrentProcessId;
            // Process id plus a new guid keeps repeated dumps of the same process from overwriting
            // each other.
            var dumpFile = new FileInfo($@"{this.dumpDirectory}\{currentId}-{System.Guid.NewGuid()}.dmp");

            // When the tool is missing nothing is written, yet the FileInfo is still returned, so
            // callers should check that the file exists.
            if (File.Exists(procDumpPath))
            {
                // -accepteula prevents the tool from waiting on a license prompt; -ma writes a
                // full memory dump. A non-zero exit code throws from ProcessHelper.Execute.
                ProcessHelper.Execute(procDumpPath, $@"-accepteula -ma {currentId} ""{dumpFile.FullName}""");
            }

            return dumpFile;
        }
    }
}
