namespace Jaltalia.Windows.Forms.Deployment
{
   using System;
   using System.IO;
   using System.Linq;

   /// <summary>
   /// Looks up assemblies in the global assembly cache (the .NET 4 and 2 caches of Windows, Mono's cache elsewhere).
   /// </summary>
   internal static class GacUtil
   {
      internal static bool IsAssemblyInGac(string assemblyName)
      {
         string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
         string[] roots =
         {
            Path.Combine(windows, "Microsoft.NET", "assembly"),
            Path.Combine(windows, "assembly"),
            Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(object).Assembly.Location)) ?? string.Empty, "gac"),
         };
         return roots.Where(Directory.Exists).Any(root =>
            Directory.Exists(Path.Combine(root, assemblyName))
            || Directory.EnumerateDirectories(root, "GAC*").Any(gac => Directory.Exists(Path.Combine(gac, assemblyName))));
      }
   }
}
