namespace Jaltalia.Windows.Forms.Deployment
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.IO;

   using Jaltalia.Data.Interfaces;

   /// <summary>
   /// The update started with /update: replaces the files without a dialog and ends the application; files in use are
   /// left to ReActivate.exe.
   /// </summary>
   internal sealed class SilentApplicationUpdate : ApplicationUpdateBase
   {
      internal SilentApplicationUpdate(bool shouldCompressFiles)
         : base(shouldCompressFiles)
      {
      }

      protected override void UpdateFiles(DirectoryInfo tempPath, IList<JaltaliaDeploymentFileInfo> filesToUpdate)
      {
         if (DoUpdateFiles(tempPath, filesToUpdate))
            tempPath.Delete(true);
         else
            Process.Start(Path.Combine(JaltaliaDeployment.BaseDirectory.FullName, ReActivateFilename), CreateReActivateParameters(tempPath).ToString()).Dispose();
         Environment.Exit(0);
      }
   }
}
