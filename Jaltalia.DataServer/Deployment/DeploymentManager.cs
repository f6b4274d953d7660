/*
 * Works out from the server configuration which files an application deployment needs, and serves
 * each file as a read stream, either raw or gzip-compressed. GetDependentFiles finds the first
 * application with the given name across all configuration settings. It returns the ReActivateExe
 * entry followed by whatever each dependency adds. DownloadFile maps a requested file to its full
 * path. Compressed requests go through a cache under the temp directory, where each compressed
 * copy is built once and reused by later requests.
 */
using System;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Collections.Generic;

using Jaltalia.Diagnostics;
using Jaltalia.Configuration;

using Jaltalia.Data.Interfaces;
using Jaltalia.Configuration.DataAccessServer;

namespace Jaltalia.Data.Server.Deployment
{
    internal sealed class DeploymentManager
    {
        /// <summary>
        /// An unknown application, or one without dependencies, returns an empty array, so
        /// ReActivateExe is added only when dependencies exist.
        /// </summary>
        internal static IList<JaltaliaDeploymentFileInfo> GetDependentFiles(string applicationName)
        {
            var dependencies = JaltaliaServerConfigurationSection.AllSettings
                .SelectMany(settings => settings.DeploymentApplications)
                .FirstOrDefault(app => app.Name == applicationName)
                ?.Dependencies;

            if (dependencies == null)
            {
                return Array.Empty<JaltaliaDeploymentFileInfo>();
            }

            IList<JaltaliaDeploymentFileInfo> infos = new List<JaltaliaDeploymentFileInfo>
            {
                JaltaliaServerConfigurationSection.Settings.DeploymentApplications.ReActivateExe
            };

            // The query casts each element to DeploymentDependencyConfigurationElement, and each
            // one appends its files to the same list.
            foreach (var info in from DeploymentDependencyConfigurationElement dependency in dependencies select dependency)
            {
                info.AddFilesToList(applicationName, infos);
            }
            return infos;
        }

        private readonly DirectoryInfo cacheDirectory = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "DeploymentFileCache"));

        internal Stream DownloadFile(string applicationName, JaltaliaDeploymentFileInfo fileInfo, StreamOptions options)
        {
            if (fileInfo == null)
            {
                throw new ArgumentNullException(nameof(fileInfo));
            }

            var reActivateExe = JaltaliaServerConfigurationSection.Settings.DeploymentApplications.ReActivateExe;
            // A request matching the ReActivateExe path is replaced by the configured entry, so
            // the full filename comes from that entry rather than from the caller's copy.
            if (fileInfo.Path == reActivateExe.Path)
            {
                fileInfo = reActivateExe;
            }

            var file = new FileInfo(fileInfo.GetFullFilename(applicationName));

            if (!options.HasFlag(StreamOptions.IsCompressed))
            {
                // Uncompressed files are opened directly with a 64 KiB buffer and shared read
                // access; the caller owns the returned stream.
                return new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, 0x10000);
            }

            return GetCompressedFile(file);
        }

        private Stream GetCompressedFile(FileInfo deploymentFile)
        {
            if (!this.cacheDirectory.Exists)
            {
                this.cacheDirectory.Create();
            }

            // The cache name holds the file name, the last-write UTC time to the second and the
            // byte length, so a changed source file gets a new cache entry; older entries are left
            // in place.
            var compressedFile = new FileInfo(Path.Combine(
                this.cacheDirectory.FullName, 
                string.Format("{0}.{1:yyyy-MM-dd-HH-mm-ss}.{2}.gz", deploymentFile.Name, deploymentFile.LastWriteTimeUtc, deploymentFile.Length)));

            if (!compressedFile.Exists)
            {
                CreateCompressedFile(deploymentFile, compressedFile);
            }

            return compressedFile.OpenRead();
        }

        private static void CreateCompressedFile(FileInfo deploymentFile, FileInfo compressedFile)
        {
            // Compression writes to a uniquely named temporary file first, so a partly written .gz
            // never appears under the cache name.
            var tempName = compressedFile.FullName + "." + EnvironmentHelper.NewGuidString(true);
            var tempFile = new FileInfo(tempName);
            using (var input = new FileStream(
                deploymentFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, 0x10000))
            {
                using (var output = new FileStream(
                    tempFile.FullName, FileMode.Create, FileAccess.Write, FileShare.None, 0x10000))
                {
                    using (var compressedOutput = new GZipStream(output, CompressionLevel.Optimal))
                    {
                        compressedOutput.Write(input);
                    }
                }
            }
            compressedFile.Refresh();
            // If another instance finished the same cache file in the meantime, its copy is kept
            // and this one is discarded.
            if (compressedFile.Exists)
            {
                // Am einfachsten, CPU schonendsten: Lass doch der anderen Instanz die Arbeit tun
                tempFile.Delete();
                return;
            }
            try
            {
                // MoveTo throws IOException when the target already exists, among other cases, and
                // that is treated as losing the same race.
                tempFile.MoveTo(compressedFile.FullName);
            }
            catch (IOException)
            {
                // Anderer Prozess kam uns zuvor
                tempFile.Delete();
            }
        }
    }
}
