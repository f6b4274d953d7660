using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Mocks;
using Jaltalia.Reflection;
using Microsoft.Win32;

namespace Jaltalia.Data.Server.Mocks
{
   /// <summary>
   /// Interface for direct access to JALTALIA databases without the component itself.
   /// <para>
   /// ATTENTION: This will be the actual implementation of IJaltaliaDbServer used by the application!
   /// </para>
   /// It will copy the real database files into a temp directory and run a local database instance providing a real database access.
   /// </summary>
   public sealed class JaltaliaSqlServerMock : JaltaliaSqlServerBase, IJaltaliaDbServer
   {
      /// <summary>
      /// Used when the per-user registry value below is absent; each run still gets its own GUID
      /// subfolder beneath this base path.
      /// </summary>
      private static readonly string fallbackPathForDatabaseFiles = Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"), "UnitTestMdfFiles");
      /// <summary>
      /// Registry.GetValue returns null when the key or value does not exist, so the temp-folder
      /// fallback applies on a fresh machine.
      /// </summary>
      private static readonly string basePathForDatabaseFiles = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\JALTALIA\DataAccess", "JaltaliaSqlServerMockDatabaseFilePath", null) ?? fallbackPathForDatabaseFiles;

      /// <summary>
      /// Guards the copy, LocalDB creation and synonym repair so that later Initialize calls only
      /// re-register the factory and clean the databases.
      /// </summary>
      private static bool wasOneTimeInitializationDone;
      private static readonly object oneTimeInitializationLock = new object();
      private static SequenceMockHelper sequenceMock = null;

      //this here is to: =) not overcomplicate the ideas (design) and balance with unit tests
      private static string databaseDestinationFolder = null;
      private static string databaseSourceFolder = null;
      /// <summary>
      /// Maps a database name (the .mdf file name without extension, case-insensitive) to its full
      /// copied .mdf path; filled once by PrepareMockDatabaseFiles.
      /// </summary>
      private static Dictionary<string, string> databaseFileNames = null;
      private JaltaliaDbMockHelper helper;

      public JaltaliaSqlServerMock()
         : base()
      {
         // The helper is handed the base class's transaction and command delegates, so statements
         // issued through the interface run against the attached mock database.
         helper = new JaltaliaDbMockHelper(BeginTransaction, ExecuteNonQuery);
      }

      /// <summary>
      /// Hands out a transaction that is not tied to the database, matching the transaction
      /// switch-off in UpdateDataCore.
      /// </summary>
      IDbTransaction IJaltaliaDbServer.BeginTransaction()
         => new DbTransactionMock();

      void IJaltaliaDbServer.ClearTransaction()
      {
      }

      int IJaltaliaDbServer.ExecuteNonQuery(string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout)
         => helper.ExecuteNonQuery(sqlCommand, sqlParameters, commandTimeout);
       
      internal override int UpdateDataCore(UpdateDatabase changes, string userIdentifier, bool useTransaction)
      {
         // Always forces useTransaction to false, whatever the caller asked for.
         return base.UpdateDataCore(changes, userIdentifier, false); //Turn off transactions
      }

      #region sequenceMock

      /// <summary>
      /// Sequence values come from the shared in-memory helper, so they are only valid after
      /// Initialize has created it.
      /// </summary>
      object IJaltaliaDbServer.GetSequenceValue(string schemaName, string sequenceName)
         => sequenceMock.GetSequenceValue(DatabaseName, schemaName, sequenceName);

      IList<long> IJaltaliaDbServer.GetSequenceValues(string schemaName, string sequenceName, int count)
         => sequenceMock.GetSequenceValues(DatabaseName, schemaName, sequenceName, count);

      /// <summary>Cached start value for sequence mock functionality. If not defined, a random value will be taken.</summary>
      public static long SequenceStartValue
      {
         // Throws NullReferenceException if read before Initialize, because sequenceMock starts
         // out null.
         get => sequenceMock.StartValue;
         set
         {
            // Cleanup runs before the new start value is stored, so values handed out earlier are
            // discarded and later ones begin from the new start.
            sequenceMock.Cleanup();
            sequenceMock.StartValue = value; //to keep it between two runs of the mock database
         }
      }
      #endregion

      #region mock server methods
      /// <summary>
      /// Initializes the mock server for given database source folder.
      /// <para/>
      /// To run the mock server as a single app domain component (system wide singleton), <paramref name="sqlLocalDbVersion"/> must be specified as well.
      /// </summary>
      /// <param name="relativeDatabaseSourceFolder">Database source folder, relative to base directory (directory from where the code was originally executed), 
      ///    from where to copy the mock database files.</param>
      /// <param name="sqlLocalDbVersion">If specified, maximizes the mock server's chances running as a single component / system wide singleton.</param>
      public static void Initialize(string relativeDatabaseSourceFolder, string sqlLocalDbVersion = null)
      {
         // The one-time setup is locked, so parallel test classes calling Initialize at the same
         // time run it only once.
         lock (oneTimeInitializationLock)
         {
            if (!wasOneTimeInitializationDone)
            {
               databaseDestinationFolder = GetDatabaseDestinationFolder();
               databaseSourceFolder = GetAbsoluteDatabaseSourceFolder(relativeDatabaseSourceFolder);
               // Makes |DataDirectory| in connection strings resolve to the per-run copy rather than
               // the source files.
               AppDomain.CurrentDomain.SetData("DataDirectory", databaseDestinationFolder);
               // Must run after both folders are set, because it copies files from the source folder
               // to the destination folder.
               InitializeAssembly(sqlLocalDbVersion);
               wasOneTimeInitializationDone = true;
            }
         }

         // If two or more test classes setup this mock,
         // the test classes are executed in parallel.
         // In this case, it is not a good idea to execute the MetadataCache,
         // so skip the LocalJaltaliaServerManagerFactory and resue the one initilized (or currently being) by the other test class.
         var factoryType = Type.GetType("Jaltalia.Data.Internal.LocalJaltaliaServerManagerFactory, Jaltalia.Components", true);
         // Resolved by name and invoked reflectively; the 'true' argument makes Type.GetType throw
         // if the assembly or type cannot be loaded.
         factoryType.Invoke("Initialize", new JaltaliaServerManager());

         // Depends on databaseFileNames from the first Initialize call; the same copied files are
         // reused on every later call.
         foreach (var db in databaseFileNames.Values)
         {// Cleanup the database in case we use a database from an earlier test run where the database was not successfully disposed.
            using (var dbServer = DbServerPoolManager.GetServer(Path.GetFileNameWithoutExtension(db), EnvironmentHelper.ApplicationName))
            {
               dbServer.Server.ExecuteNonQuery("Cleanup", null, null);
            }
         }

         // A fresh helper on every Initialize discards sequence state from earlier test classes.
         sequenceMock = new SequenceMockHelper();
      }

      /// <summary>
      /// Removes all residual database files from disk;
      /// shuts down LocalDb. Call this method just before unit tests finish!
      /// </summary>
      public static void FinalCleanup()
      {
         // LocalDB is stopped first so the attached .mdf files are released before the folder is
         // deleted.
         StopLocalDb();
         if (EnvironmentHelperMock.IsBuildServer)
         {
            // Only build-server runs use a GUID instance of their own; the shared MSSQLLocalDB
            // default instance is kept on developer machines.
            DeleteLocalDbInstance();
         }

         // Null when Initialize never ran, so there is nothing to delete.
         if (!StringExtensions.IsNullOrEmpty(databaseDestinationFolder))
         {
            Directory.Delete(databaseDestinationFolder, true);
         }
      }

      private static void InitializeAssembly(string sqlLocalDbVersion)
      {
         // The instance must exist before the synonym repair below, which opens connections to it.
         CreateLocalDbInstance(sqlLocalDbVersion);
         PrepareMockDatabaseFiles();
         foreach (var db in databaseFileNames.Values)
         {
            // Runs only after every file has been copied and registered, because each repair looks
            // up the other databases in databaseFileNames.
            CorrectSynonyms(db);
         }

         // On the build server the configured connection strings are rewritten in memory to point
         // at the per-process GUID instance; all other keys are kept.
         if (EnvironmentHelperMock.IsBuildServer)
         {
            var connection = new SqlConnectionStringBuilder();
            var dbs = ( (JaltaliaServerConfigurationSection)ConfigurationManager.GetSection("jaltaliaServer") ).Databases;
            foreach (DatabaseConfigurationElement db in dbs)
            {
               connection.ConnectionString = db.ConnectionString;
               connection.DataSource = $@"(localdb)\{InstanceName}";
               db.ConnectionString = connection.ConnectionString;
            }
         }
      }

      private static string GetAbsoluteDatabaseSourceFolder(string relativeDatabaseSourceFolder)
      {
         //This is a work arround to get the right path to the source databases for the mock.
         //When we use MsTest with TeamExplorer we know the path to the project where the tests live.
         //This is not true when we use the DbServerMock from an other project.
         //Then we have to search the path, starting at the execution directory and walking up the parent directories,
         //also looking below the build sources directory when it is set.
         var di = new FileInfo(EnvironmentHelper.MainAssembly.Location).Directory;
         // Walks from the main assembly folder up to the drive root and returns the first match;
         // reaching the root throws DirectoryNotFoundException.
         while (di != null)
         {
            var database = new DirectoryInfo(Path.Combine(di.FullName, relativeDatabaseSourceFolder));
            if (database.Exists)
            {
               return database.FullName;
            }

            // Checked again on every level even though it does not depend on di, so its result is
            // the same at each step.
            var buildSourcesDirectory = GetEnvironmentVariable("BUILD_SOURCESDIRECTORY");
            if (!string.IsNullOrEmpty(buildSourcesDirectory))
            {
               database = new DirectoryInfo(Path.Combine(buildSourcesDirectory, relativeDatabaseSourceFolder));
               if (database.Exists)
               {
                  return database.FullName;
               }
            }

            di = di.Parent;
         }

         throw new DirectoryNotFoundException(relativeDatabaseSourceFolder);
      }

      private static string GetEnvironmentVariable(string name)
      {
         return Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Process);
      }

      private static string GetDatabaseDestinationFolder()
      {
         // A new GUID folder per run keeps parallel or leftover runs from sharing database files.
         var destinationFolder = Path.Combine(basePathForDatabaseFiles, EnvironmentHelper.NewGuidString(true));
         Directory.CreateDirectory(destinationFolder);
         return destinationFolder;
      }

      private static void PrepareMockDatabaseFiles()
      {
         databaseFileNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

         foreach (var sourceFilePath in Directory.GetFiles(databaseSourceFolder))
         {
            // Builds the same path that GetFiles already returned.
            var sourceFile = Path.Combine(databaseSourceFolder, Path.GetFileName(sourceFilePath));
            var destinationFile = Path.Combine(databaseDestinationFolder, Path.GetFileName(sourceFilePath));
            // Overwrites any existing copy; the attributes are then reset because read-only source
            // files would stay read-only and could not be written by SQL Server.
            File.Copy(sourceFile, destinationFile, true);
            File.SetAttributes(destinationFile, FileAttributes.Normal);

            if (Path.GetExtension(destinationFile).Equals(".mdf", StringComparison.OrdinalIgnoreCase))
            {
               // Add throws on a duplicate name, but that cannot happen here because file names in
               // one folder are unique.
               databaseFileNames.Add(Path.GetFileNameWithoutExtension(destinationFile), destinationFile);
            }
         }
      }

      private static void CorrectSynonyms(string databaseFileName)
      {
         // For a plain file path with no brackets this is simply the file name without extension,
         // e.g. "C:\x\Orders.mdf" becomes "Orders".
         var currentDatabaseName = Path.GetFileNameWithoutExtension(databaseFileName.Split(']')[0].Trim('['));
         // All synonyms are read before any is changed, so the drop/create below does not alter
         // the rows being iterated.
         foreach (var row in ExecuteReader(databaseFileName, "select sch.name, syn.name, syn.base_object_name from " +
            "      sys.synonyms syn inner join sys.schemas  sch on syn.schema_id = sch.schema_id"))
         {
            CorrectSynonym(databaseFileName, currentDatabaseName, row);
         }
      }

      private static void CorrectSynonym(string databaseFileName, string currentDatabaseName, IList<object> row)
      {
         var schemaName = (string)row[0];
         var synonymName = (string)row[1];
         var baseName = (string)row[2];

         // Synonyms into the same database are left alone; only cross-database ones need pointing
         // at the copied files.
         if (!baseName.StartsWith("[" + currentDatabaseName + "]", StringComparison.OrdinalIgnoreCase))
         {
            // Example: "[Stock].[dbo].[Items]" gives "Stock", which must be the name of a copied
            // .mdf or the dictionary lookup throws KeyNotFoundException.
            var databaseName = Path.GetFileNameWithoutExtension(baseName.Split(']')[0].Trim('['));
            var newDatabaseFile = databaseFileNames[databaseName];
            ExecuteNonQuery(databaseFileName, "drop synonym " + QuoteName(schemaName) + "." + QuoteName(synonymName));
            // The bracketed database part is replaced by the double-quoted .mdf path (embedded
            // quotes doubled), so the synonym targets the copy attached under its file path.
            ExecuteNonQuery(databaseFileName, "create synonym " + QuoteName(schemaName) + "." + QuoteName(synonymName) + " for " + baseName.Replace("[" + databaseName + "]",  "\"" + newDatabaseFile.Replace("\"", "\"\"")  + "\"") + ";");
         }
      }

      private static string QuoteName(string name)
      {
         // Closing brackets are doubled, so a name such as a]b becomes [a]]b].
         return "[" + name.Replace("]", "]]") + "]";
      }

      private static SqlConnection CreateConnection(string databaseFileName)
      {
         // AttachDbFileName attaches the file on first use, so the database name on this instance
         // is its full path.
         return new SqlConnection(@"Server=(localdb)\" + InstanceName + ";Integrated Security=true;" + "AttachDbFileName=" + databaseFileName);
      }

      private static IList<IList<object>> ExecuteReader(string databaseFileName, string sql)
      {
         var table = new List<IList<object>>();

         using (var connection = CreateConnection(databaseFileName))
         {
            connection.Open();
            using (var command = connection.CreateCommand())
            {
               command.CommandText = sql;

               using (var reader = command.ExecuteReader())
               {
                  while (reader.Read())
                  {
                     // GetValues fills one object per column; DBNull stays as it is and is not
                     // converted to null.
                     var values = new object[reader.FieldCount];
                     reader.GetValues(values);
                     table.Add(values);
                  }
               }
            }
         }

         return table;
      }

      private static void ExecuteNonQuery(string databaseFileName, string sql)
      {
         using (var connection = CreateConnection(databaseFileName))
         {
            connection.Open();
            using (var command = connection.CreateCommand())
            {
               command.CommandText = sql;
               command.ExecuteNonQuery();
            }
         }
      }
      #endregion

      #region Local DB Initialization
      /// <summary>
      /// Chosen lazily once per process; the instance in SqlLocalDb.exe commands and connection
      /// strings always matches.
      /// </summary>
      private static string instanceName = null;
      /// <summary>Returns a unique-per process LocalDB instance name, if executed in build server environment.
      /// Otherwise, returns MSSQLLocalDB (system installed default instance name).</summary>
      private static string InstanceName
      {
         get
         {
            if (instanceName == null)
            {
               instanceName = EnvironmentHelperMock.IsBuildServer ? EnvironmentHelper.NewGuidString(true) : @"MSSQLLocalDB";
            }
            return instanceName;
         }
      }

      private static void RunLocalDbCommand(string command, string sqlLocalDbVersion = null)
      {
         using (var process = new System.Diagnostics.Process())
         {
            process.StartInfo = new System.Diagnostics.ProcessStartInfo
            {
               WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
               FileName = "SqlLocalDb.exe",
               Arguments = command + " " + InstanceName + " " + sqlLocalDbVersion
            };
            process.Start();
            // Blocks until SqlLocalDb.exe exits; its exit code is never checked, so a failed
            // create or stop goes unnoticed here.
            process.WaitForExit();
         }
      }

      private static void StopLocalDb() => RunLocalDbCommand("stop");

      private static void CreateLocalDbInstance(string sqlLocalDbVersion) => RunLocalDbCommand("create", sqlLocalDbVersion);

      private static void DeleteLocalDbInstance() => RunLocalDbCommand("delete");
      #endregion
      #region IDisposable
      public sealed override void Dispose()
      {
         // Nulling the helper after disposal makes a second Dispose call skip it.
         helper?.Dispose();
         helper = null;
         base.Dispose();
      }
      #endregion
   }
}
