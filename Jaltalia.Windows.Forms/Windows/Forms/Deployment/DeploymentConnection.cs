namespace Jaltalia.Windows.Forms.Deployment
{
   using System;
   using System.Collections.Generic;
   using System.IO;
   using System.IO.Compression;

   using Jaltalia.Data.Interfaces;
   using Jaltalia.Diagnostics;
   using Jaltalia.Security;
   using Jaltalia.ServiceModel.Internal;

   /// <summary>
   /// Reaches the deployment files of the application through the data access server: the list of files the client needs
   /// and the download of each file (optionally gzip-compressed on the way).
   /// </summary>
   internal sealed class DeploymentConnection : WcfConnectionBase<IJaltaliaServerManager>
   {
      private const int bufferSize = 0x10000;

      /// <summary>
      /// Raised while a file is downloaded, with the bytes of that file received so far.
      /// </summary>
      internal event EventHandler<JaltaliaDeploymentEventArgs> BytesReceived;

      internal IList<JaltaliaDeploymentFileInfo> GetDependentFiles() =>
         Invoke((server, info) => server.GetDependentFiles(PermissionContext.UserPrincipalNameWithHost, EnvironmentHelper.ApplicationName), null, null, null);

      internal void DownloadFile(JaltaliaDeploymentFileInfo fileInfo, string targetFile, bool shouldCompressFiles)
      {
         Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
         var options = shouldCompressFiles ? StreamOptions.IsCompressed : StreamOptions.None;
         using (var source = Invoke((server, info) => server.DownloadFile(PermissionContext.UserPrincipalNameWithHost, EnvironmentHelper.ApplicationName, fileInfo, options), null, null, null))
         using (var content = shouldCompressFiles ? new GZipStream(source, CompressionMode.Decompress) : source)
         using (var target = new FileStream(targetFile, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize))
         {
            var buffer = new byte[bufferSize];
            long received = 0;
            int count;
            while ((count = content.Read(buffer, 0, buffer.Length)) > 0)
            {
               target.Write(buffer, 0, count);
               received += count;
               BytesReceived?.Invoke(this, new JaltaliaDeploymentEventArgs(received));
            }
         }

         // The file carries the deployment time stamp, so MustUpdateFile sees it as current afterwards.
         File.SetLastWriteTimeUtc(targetFile, fileInfo.Timestamp);
      }
   }
}
