/*
 * Fetches from a deployment connection the list of files the application needs, deletes local
 * files that are not on it, and downloads missing or older files into a new GUID-named folder
 * under the install directory. Execute runs these steps in order. Derived initiators supply
 * UpdateFiles, and DoUpdateFiles gives them the download-and-replace step, reporting progress
 * through overridable hooks. Relative paths are resolved through CombineWithinDirectory, which
 * throws for targets outside the base directory. A process environment counter records finished
 * passes and blocks Execute after three of them.
 */
namespace Jaltalia.Windows.Forms.Deployment
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics.CodeAnalysis;
   using System.Globalization;
   using System.IO;
   using System.Linq;
   using System.Text.RegularExpressions;

   using Jaltalia.Annotations;
   using Jaltalia.Data.Interfaces;
   using Jaltalia.Diagnostics;
   using Jaltalia.Io;
   using Jaltalia.Reflection.Internal;

   /// <summary>
   /// Base class for all updates initiators.
   /// </summary>
   internal abstract class ApplicationUpdateBase : IDisposable
   {
      /// <summary>
      /// Every dependent-file list must contain this name. A top-level copy is moved into place
      /// before all other files, and a failure there aborts the update.
      /// </summary>
      protected const String ReActivateFilename = "ReActivate.exe";
      /// <summary>
      /// The pattern is unanchored, so any name containing "DevExpress", then more characters, then
      /// ".dll" matches, such as "DevExpress.Utils.dll".
      /// </summary>
      private static readonly Regex devExpressFileName = new Regex(@"DevExpress.+\.dll", RegexOptions.Compiled);

      /// <summary>
      /// One connection supplies both the file list and every download, so DoUpdateFiles detaches
      /// its progress handler when it is done.
      /// </summary>
      private readonly DeploymentConnection connection = new DeploymentConnection();
      private readonly Boolean shouldCompressFiles;

      /// <summary>
      /// Initializes a new instance of the <see cref="ApplicationUpdateBase"/> class.
      /// </summary>
      /// <param name="shouldCompressFiles">Specifies whether files should be compressed during transmission.</param>
      protected ApplicationUpdateBase(Boolean shouldCompressFiles)
      {
         this.shouldCompressFiles = shouldCompressFiles;
      }

      /// <summary>
      /// Gets the number of updates that have been applied.
      /// </summary>
      private static Int32 UpdateCount
      {
         // Kept in a process environment variable, so it outlives instances of this class. While
         // the variable is unset, Convert.ToInt32 of a null string gives 0.
         get => Convert.ToInt32(Environment.GetEnvironmentVariable("UpdateCount", EnvironmentVariableTarget.Process), CultureInfo.InvariantCulture);
         set => Environment.SetEnvironmentVariable("UpdateCount", value.ToString(CultureInfo.InvariantCulture), EnvironmentVariableTarget.Process);
      }

      /// <summary>
      /// Executes the update.
      /// </summary>
      [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "")]
      [SuppressMessage("Microsoft.Documentation", "PC0009:ExceptionNotDocumented", Justification = "")]
      [SuppressMessage("Microsoft.Documentation", "PC0013:CheckedExceptionNotDocumented", Justification = "")]
      [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "")]
      [SuppressMessage("Microsoft.Design", "Ca1822:MarkMembersAsStatic", Justification = "Using services to perform operation.")]
      [SuppressMessage("Microsoft.Documentation", "PC0003:NotDocumentedPrivateDeclaration", Justification = "")]
      // ReSharper disable once VirtualMemberNeverOverriden.Global
      internal virtual void Execute()
      {
         // Each completed DoUpdateFiles raises the count by one, so after three passes the count
         // is 3 and the next Execute throws.
         if (UpdateCount > 2)
         {
            throw new InvalidOperationException(FormErrors.DeploymentMultipleUpdates);
         }

         var requiredFiles = connection.GetDependentFiles();

         // A null or empty list skips validation and deletion as well as downloading.
         if (requiredFiles.IsNullOrEmpty())
         {
            return;
         }

         ValidateReActivateExe(requiredFiles);
         // This runs before the temp folder exists, so the new download folder is not deleted. Any
         // file under the base directory whose path does not end with a listed path is removed.
         DeleteUnknownFiles(requiredFiles);

         var filesToUpdate = requiredFiles.Where(MustUpdateFile).ToList();

         if (filesToUpdate.Count > 0)
         {
            var tempPath = new DirectoryInfo(Path.Combine(JaltaliaDeployment.BaseDirectory.FullName, EnvironmentHelper.NewGuidString(true)));
            if (!tempPath.Exists)
            {
               tempPath.Create();
            }

            UpdateFiles(tempPath, filesToUpdate);
         }
      }

      /// <summary>
      /// A local copy is kept when it exists and its UTC write time is at or after the deployment
      /// timestamp. For example, local 10:00 against server 09:00 gives false. Missing or older
      /// files are updated, unless the name matches the DevExpress pattern and that assembly's
      /// simple name is found in the GAC.
      /// </summary>
      internal static Boolean MustUpdateFile(JaltaliaDeploymentFileInfo deployInfo)
      {
         // A listed path that resolves outside the base directory throws here, which stops
         // Execute.
         var finalTargetFile = new FileInfo(CombineWithinDirectory(JaltaliaDeployment.BaseDirectory.FullName, deployInfo.Path));

         if (finalTargetFile.Exists && finalTargetFile.LastWriteTimeUtc >= deployInfo.Timestamp)
         {
            return false;
         }

         if (!devExpressFileName.IsMatch(finalTargetFile.Name))
         {
            return true;
         }

         // Never update a DevExpress file when it is in the GAC.
         return !GacUtil.IsAssemblyInGac(Path.GetFileNameWithoutExtension(finalTargetFile.FullName));
      }

      /// <summary>
      /// Default arguments for the helper executable: the temp and install folders, this process's
      /// id, and the move and remove-temp switches. Overrides can change them.
      /// </summary>
      internal virtual ReActivateParameterBuilder CreateReActivateParameters(DirectoryInfo tempPath)
      {
         var defaults = new ReActivateParameterBuilder();
         defaults.SetTemporaryPath(tempPath);
         defaults.SetInstallPath(JaltaliaDeployment.BaseDirectory);
         defaults.SetProcessId(EnvironmentHelper.CurrentProcessId);
         defaults.SetMoveFiles();
         defaults.SetRemoveTemporaryPath();

         return defaults;
      }

      private static void ValidateReActivateExe(IList<JaltaliaDeploymentFileInfo> requiredFiles)
      {
         // This is a case-insensitive substring test, so a path like "bin\ReActivate.exe" also
         // passes. DoUpdateFiles singles out only the exact top-level name.
         if (requiredFiles.FirstOrDefault(info => info.Path.Contains(ReActivateFilename, StringComparison.InvariantCultureIgnoreCase)) == null)
         {
            throw new InvalidOperationException(FormErrors.DeploymentElementNotDefined.FormatWith(ReActivateFilename));
         }
      }

      private static void DeleteUnknownFiles(IList<JaltaliaDeploymentFileInfo> requiredFiles)
      {
         var fileFinder = new FileFinder
         {
            SearchDirectory = JaltaliaDeployment.BaseDirectory.FullName,
            Options = FileFindOptions.AddDirectory | FileFindOptions.SearchSubdirectories
         };

         if (fileFinder.Find())
         {
            // With "bin\a.dll" required, "C:\App\bin\a.dll" is kept and "C:\App\old.dll" is
            // deleted. When Find returns false, nothing is deleted.
            var unknownFiles = fileFinder.Files.Where(file => requiredFiles.Any(fileInfo => file.EndsWith(fileInfo.Path, StringComparison.OrdinalIgnoreCase)) == false);

            foreach (var file in unknownFiles)
            {
               File.Delete(file);
            }
         }
      }

      [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "")]
      [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "")]
      [SuppressMessage("Microsoft.Design", "Ca1822:MarkMembersAsStatic", Justification = "Using state to perform operation.")]
      protected Boolean DoUpdateFiles(DirectoryInfo tempPath, IList<JaltaliaDeploymentFileInfo> filesToUpdate)
      {
         // This stays true unless moving an ordinary file fails. A failed helper move throws
         // instead.
         var retVal = true;
         FileInfo reActivateFile = null;

         var updateInformation = CreateUpdateInformation(filesToUpdate);

         DownloadStarting();

         var filesDownloaded = new Dictionary<FileInfo, JaltaliaDeploymentFileInfo>();

         // The delegate is held in a local so this same instance can be removed in the finally
         // block, even when a download throws.
         EventHandler<JaltaliaDeploymentEventArgs> handler = (sender, args) => HandleBytesReceived(updateInformation, args);
         connection.BytesReceived += handler;
         try
         {
            for (var index = 0; index < filesToUpdate.Count; index++)
            {
               var fileInfo = filesToUpdate[index];
               var tempFile = new FileInfo(CombineWithinDirectory(tempPath.FullName, fileInfo.Path));
               // The result is discarded. The call only makes an entry that points outside the
               // install directory throw before its download starts.
               CombineWithinDirectory(JaltaliaDeployment.BaseDirectory.FullName, fileInfo.Path);

               // One-based: with three files the index runs 1, 2, 3.
               updateInformation.CurrentFileIndex = index + 1;
               updateInformation.CurrentFile = fileInfo;

               // Each file goes to the temp folder under its relative path. The install directory
               // stays untouched until every download has finished.
               connection.DownloadFile(fileInfo, tempFile.FullName, shouldCompressFiles);

               if (fileInfo.Path.Equals(ReActivateFilename, StringComparison.OrdinalIgnoreCase))
               {
                  reActivateFile = tempFile;
               }
               else
               {
                  filesDownloaded.Add(tempFile, fileInfo);
               }
            }
         }
         finally
         {
            connection.BytesReceived -= handler;
         }

         // If the helper cannot be moved, this throws and leaves the other downloads in the temp
         // folder.
         if (reActivateFile != null && !ReplaceFile(reActivateFile.FullName, ReActivateFilename))
         {
            throw new InvalidOperationException(FormErrors.DeploymentUpdateFileFailed.FormatWith(ReActivateFilename));
         }

         // A failure here only clears retVal, so the remaining files are still attempted.
         foreach (var pair in filesDownloaded)
         {
            if (!ReplaceFile(pair.Key.FullName, pair.Value.Path))
            {
               retVal = false;
            }
         }

         // This point is reached only when nothing threw. The counter rises even if some moves
         // failed.
         DownloadFinished();
         UpdateCount++;

         return retVal;
      }

      protected virtual void HandleBytesReceived(UpdateInformation updateInformation, JaltaliaDeploymentEventArgs args)
      {
         updateInformation.CurrentBytesReceived = args.BytesAlreadyReceived;
      }

      protected virtual UpdateInformation CreateUpdateInformation(IList<JaltaliaDeploymentFileInfo> updateFiles)
      {
         // File sizes 100 and 250 give a total of 350 bytes over 2 files.
         return new UpdateInformation(updateFiles.Sum(info => info.FileSize), updateFiles.Count);
      }

      /// <summary>
      /// Runs after the progress object is built and before the first download.
      /// </summary>
      [MayOmitBaseMethodCall]
      protected virtual void DownloadStarting()
      {
      }

      [MayOmitBaseMethodCall]
      protected virtual void DownloadFinished()
      {
      }

      [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "")]
      [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ReActivate", Justification = "")]
      [SuppressMessage("Microsoft.Design", "Ca1822:MarkMembersAsStatic", Justification = "Using state to perform operation.")]
      private static Boolean ReplaceFile(String sourceFile, String targetFile)
      {
         try
         {
            // The InvalidOperationException for an outside path is not caught here, so it
            // propagates to the caller.
            targetFile = CombineWithinDirectory(JaltaliaDeployment.BaseDirectory.FullName, targetFile);

            var directory = Path.GetDirectoryName(targetFile);

            if (directory.Length > 0 && !Directory.Exists(directory))
            {
               Directory.CreateDirectory(directory);
            }

            // The existing file is deleted first because the two-argument File.Move fails when the
            // destination exists.
            if (File.Exists(targetFile))
            {
               File.Delete(targetFile);
            }

            File.Move(sourceFile, targetFile);

            return true;
         }
         catch (IOException)
         {
         }
         catch (UnauthorizedAccessException)
         {
         }

         // IO and access errors end here as false. Other exceptions propagate.
         return false;
      }

      /// <summary>
      /// Base "C:\App" with "..\Other\x.dll" resolves to "C:\Other\x.dll", which fails the prefix
      /// test and throws. A rooted relativePath replaces the base in Path.Combine and is checked
      /// the same way.
      /// </summary>
      private static String CombineWithinDirectory(String baseDirectory, String relativePath)
      {
         var basePath = Path.GetFullPath(baseDirectory);
         var fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
         // The trailing separator keeps a sibling such as "C:\AppData\x" from passing as inside
         // "C:\App".
         var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? basePath : basePath + Path.DirectorySeparatorChar;

         if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
         {
            throw new InvalidOperationException(FormErrors.DeploymentUpdateFileFailed.FormatWith(relativePath));
         }

         return fullPath;
      }

      /// <summary>
      /// Performs operations specific to the individual update initiators.
      /// </summary>
      /// <param name="tempPath">The temporary path.</param>
      /// <param name="filesToUpdate">The files to update.</param>
      protected abstract void UpdateFiles(DirectoryInfo tempPath, IList<JaltaliaDeploymentFileInfo> filesToUpdate);

      /// <summary>
      /// Releases unmanaged and - optionally - managed resources.
      /// </summary>
      [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "")]
      public virtual void Dispose()
      {
         // Nothing is released here. The method only suppresses finalization, and overrides can
         // add cleanup.
         GC.SuppressFinalize(this);
      }
   }
}
