namespace Jaltalia.Windows.Forms.Deployment
{
   using System;
   using System.Globalization;

   using Jaltalia.Data.Interfaces;

   /// <summary>
   /// Progress of an update over all files: reports the total percentage, the file being loaded and the bytes of that
   /// file whenever new bytes arrive.
   /// </summary>
   internal sealed class UpdateInformation
   {
      private readonly long totalBytes;
      private readonly int fileCount;
      private long completedBytes;
      private long currentBytesReceived;
      private int currentFileIndex;

      internal UpdateInformation(long totalBytes, int fileCount)
      {
         this.totalBytes = totalBytes;
         this.fileCount = fileCount;
      }

      internal event Action<int> UpdatePercent;

      internal event Action<string> UpdateTotal;

      internal event Action<string> UpdateCurrent;

      internal JaltaliaDeploymentFileInfo CurrentFile { get; set; }

      /// <summary>One-based index of the file being loaded; moving on counts the previous file as complete.</summary>
      internal int CurrentFileIndex
      {
         get => currentFileIndex;
         set
         {
            completedBytes += currentBytesReceived;
            currentBytesReceived = 0;
            currentFileIndex = value;
         }
      }

      internal long CurrentBytesReceived
      {
         get => currentBytesReceived;
         set
         {
            currentBytesReceived = value;
            long received = completedBytes + value;
            UpdatePercent?.Invoke(totalBytes <= 0 ? 100 : (int)Math.Min(100, received * 100 / totalBytes));
            UpdateTotal?.Invoke(string.Format(CultureInfo.CurrentCulture, FormMessages.FileUpdateInfo, currentFileIndex, fileCount, CurrentFile?.Path));
            UpdateCurrent?.Invoke(string.Format(CultureInfo.CurrentCulture, FormMessages.CurrentFileProgress, value, CurrentFile?.FileSize ?? 0));
         }
      }
   }
}
