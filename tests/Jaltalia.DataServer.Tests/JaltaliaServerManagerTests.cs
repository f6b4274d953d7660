/*
 * Calls the data server's manager class in-process for streamed dummy and query data, the
 * configured system kind, the file archive and the conversion of errors into WCF faults. Every
 * test gets a new manager, and the archive tests write under a configured relative directory that
 * resolves against the test binaries. Refused archive writes, an unknown database and an
 * unreachable server must all reach the caller as FaultException with a FaultDetail.
 */
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server;
using Jaltalia.ServiceModel;
using Xunit;

namespace Jaltalia.DataServer.Tests
{
    public class JaltaliaServerManagerTests
    {
        private readonly JaltaliaServerManager manager = new JaltaliaServerManager();

        /// <summary>
        /// xUnit creates the class once per test, so the working directory is set before every
        /// test.
        /// </summary>
        public JaltaliaServerManagerTests()
        {
            // The archive path of App.config is relative.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        [Fact]
        public void QueryDummyDataStreamsTheRequestedRows()
        {
            using (var stream = manager.QueryDummyData("user", "TestApp", 3))
            using (var reader = DataAccessContract.CreateXmlReader(stream, DataAccessXmlVersion.Default))
            {
                // Each of the 3 requested rows carries 20 attributes, one per column.
                var rows = XDocument.Load(reader).Root.Descendants("Row").ToList();
                Assert.Equal(3, rows.Count);
                Assert.All(rows, row => Assert.Equal(20, row.Attributes().Count()));
            }
        }

        [Fact]
        public void StreamedRowAfterARepeatedColumnNameKeepsItsValues()
        {
            // Two columns share the name x and y is null; metadata is excluded, so only data rows
            // are streamed.
            var query = new QueryDataParameter { DatabaseName = "Pg", MetadataOption = MetadataOption.ExcludeMetadata, SqlCommand = "select 'a' as x, 'b' as x, null as y, 'c' as z" };
            using (var stream = manager.QueryDataStreamed("user", "TestApp", new[] { query }, null, DataAccessXmlVersion.Default))
            using (var reader = DataAccessContract.CreateXmlReader(stream, DataAccessXmlVersion.Default))
            {
                var row = XDocument.Load(reader).Root.Descendants("DataRow").Single();
                // Only the first x becomes an attribute and the null y is left out, while z after
                // the repeated name still holds c.
                Assert.Equal(new[] { "x=a", "z=c" }, row.Attributes().Select(attribute => attribute.Name.LocalName + "=" + attribute.Value));
            }
        }

        [Fact]
        public void GetSystemKindReturnsTheConfiguredKind()
        {
            Assert.Equal(SystemKind.Test, manager.GetSystemKind("user", "TestApp"));
        }

        [Fact]
        public void ArchiveFilesCanBeUploadedListedReadAndDeleted()
        {
            var content = Encoding.UTF8.GetBytes("archived text");
            // The path sub/a.txt puts the file in a subdirectory of the archive.
            manager.ArchiveUploadStream(new UploadArchiveFileRequest { UserIdentifier = "user", ApplicationName = "TestApp", ArchiveName = "Docs", FilePath = "sub/a.txt", Content = new MemoryStream(content) });

            Assert.Equal(content.Length, manager.ArchiveGetFileInfo("user", "TestApp", "Docs", "sub/a.txt").FileSize);
            Assert.Contains(manager.ArchiveListFiles("user", "TestApp", "Docs", string.Empty, "*.txt", true), info => info.FilePath.EndsWith("a.txt", StringComparison.Ordinal));
            // The download goes through ReaderApp, so a read-only application can read what
            // TestApp wrote.
            using (var reader = new StreamReader(manager.ArchiveDownloadStream("user", "ReaderApp", "Docs", "sub/a.txt")))
            {
                Assert.Equal("archived text", reader.ReadToEnd());
            }

            manager.ArchiveDeleteFile("user", "TestApp", "Docs", "sub/a.txt");
            // After deletion the info call returns null instead of throwing.
            Assert.Null(manager.ArchiveGetFileInfo("user", "TestApp", "Docs", "sub/a.txt"));
        }

        [Fact]
        public void ArchivePathEndingInASeparatorListsWholeFilePaths()
        {
            // The archive configuration is shared, so the finally block restores its path even
            // when an assert fails.
            var archive = JaltaliaServerConfigurationSection.Settings.Archives.GetArchiveConfig("Docs");
            var path = archive.Path;
            archive.Path = path + Path.DirectorySeparatorChar;
            try
            {
                manager.ArchiveUploadStream(new UploadArchiveFileRequest { UserIdentifier = "user", ApplicationName = "TestApp", ArchiveName = "Docs", FilePath = "list/b.txt", Content = new MemoryStream(new byte[1]) });
                // With a trailing separator on the archive path, the listed path is still list and
                // b.txt joined by the platform separator, not cut short by one character.
                Assert.Equal(new[] { Path.Combine("list", "b.txt") }, manager.ArchiveListFiles("user", "TestApp", "Docs", "list", "*.txt", true).Select(info => info.FilePath));
                manager.ArchiveDeleteFile("user", "TestApp", "Docs", "list/b.txt");
            }
            finally
            {
                archive.Path = path;
            }
        }

        /// <summary>
        /// Three refused writes: a read-only application, a path that climbs out of the archive,
        /// and another application that may not write.
        /// </summary>
        [Theory]
        [InlineData("ReaderApp", "b.txt")]
        [InlineData("TestApp", "../outside.txt")]
        [InlineData("OtherApp", "b.txt")]
        public void RefusedArchiveWritesBecomeFaults(string applicationName, string filePath)
        {
            Assert.Throws<FaultException<FaultDetail>>(() => manager.ArchiveUploadStream(new UploadArchiveFileRequest { UserIdentifier = "user", ApplicationName = applicationName, ArchiveName = "Docs", FilePath = filePath, Content = new MemoryStream(new byte[1]) }));
            // Nothing may exist under TestArchive afterwards.
            Assert.False(File.Exists(Path.Combine("TestArchive", filePath)));
        }

        [Fact]
        public void UnknownDatabaseBecomesAFault()
        {
            Assert.Throws<FaultException<FaultDetail>>(() => manager.GetDbNow("user", "TestApp", "NoSuchDatabase"));
        }

        [Fact]
        public void UnreachableOracleServerBecomesAFault()
        {
            // The Ora database cannot be reached, and the error comes back as a fault.
            Assert.Throws<FaultException<FaultDetail>>(() => manager.QueryScalar("user", "TestApp", "Ora", "select 1 from dual", null, null, "c1"));
        }

        [Fact]
        public void CancelOfNothingRunningDoesNotThrow()
        {
            // Cancelling an id with nothing running must simply return.
            manager.Cancel("user", "TestApp", "unknown");
        }
    }
}
