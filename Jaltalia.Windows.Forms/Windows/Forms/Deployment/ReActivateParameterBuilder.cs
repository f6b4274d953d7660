namespace Jaltalia.Windows.Forms.Deployment
{
   using System.Collections.Generic;
   using System.Globalization;
   using System.IO;

   /// <summary>
   /// Builds the command line of ReActivate.exe, which finishes an update after the application has ended: where the new
   /// files are, where they go, which process to wait for, what to do with the files and what to start afterwards.
   /// </summary>
   internal sealed class ReActivateParameterBuilder
   {
      private readonly List<string> parameters = new List<string>();

      internal void SetTemporaryPath(DirectoryInfo temporaryPath) => Add("temp", temporaryPath.FullName);

      internal void SetInstallPath(DirectoryInfo installPath) => Add("install", installPath.FullName);

      internal void SetProcessId(int processId) => Add("pid", processId.ToString(CultureInfo.InvariantCulture));

      internal void SetMoveFiles() => parameters.Add("/move");

      internal void SetRemoveTemporaryPath() => parameters.Add("/removetemp");

      internal void SetStartApplicationPath(string applicationPath) => Add("start", applicationPath);

      private void Add(string name, string value) => parameters.Add("/" + name + ":\"" + value + "\"");

      public override string ToString() => string.Join(" ", parameters);
   }
}
