/*
 * Integration tests of the data access service over WCF. RunningService is an xUnit collection
 * fixture. It points the configured archive and deployment application at new temporary folders,
 * starts the service in-process and opens one basicHttpBinding channel. Every test class of the
 * "Service" collection receives this single instance, and xUnit disposes it after the last of
 * them. The tests call the contract with a fixed user and application name. They check the answers
 * over the channel and, where files are involved, on disk in the fixture's folders.
 */
using System.IO.Compression;
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;
using Jaltalia.ComponentModel;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.ServiceModel;
using Xunit;

namespace Jaltalia.DataAccessService.Tests
{
    /// <summary>
    /// Starts the service as -executeDirect does, with the archive and the deployment in a
    /// temporary folder, and connects to it over basicHttpBinding.
    /// </summary>
    public sealed class RunningService : IDisposable
    {
        internal const string User = "user", App = "TestClient", Archive = "Documents";
        /// <summary>
        /// A new GUID per fixture gives each run its own folder; Dispose deletes it recursively.
        /// </summary>
        private readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DataAccessServiceTests-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly DataAccessService service = new DataAccessService();
        /// <summary>
        /// Streamed transfer and a MaxReceivedMessageSize of int.MaxValue let whole files pass as
        /// streams over the fixed address on port 8801.
        /// </summary>
        private readonly ChannelFactory<IJaltaliaServerManager> factory = new ChannelFactory<IJaltaliaServerManager>(
            new BasicHttpBinding { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = int.MaxValue }, "http://127.0.0.1:8801/DataAccess/JaltaliaServerManager.svc");

        public RunningService()
        {
            ArchiveFolder = Directory.CreateDirectory(Path.Combine(root, "Archive")).FullName;
            DeploymentFolder = Directory.CreateDirectory(Path.Combine(root, "Deployment")).FullName;
            // Plain text content: the tests only list and download these files.
            File.WriteAllText(Path.Combine(DeploymentFolder, "ReActivate.exe"), "restarts the client");
            // Twelve characters repeated 500 times give a 6000-character ASCII file, so its byte
            // size equals its string length, which the deployment test compares.
            File.WriteAllText(Path.Combine(DeploymentFolder, "Client.dll"), string.Concat(Enumerable.Repeat("client code ", 500)));

            // The loaded settings are changed in memory before StartDirect. Single requires
            // exactly one archive and one deployment application in the configuration file.
            var settings = JaltaliaServerConfigurationSection.Settings;
            settings.Archives.Single().Path = ArchiveFolder;
            settings.DeploymentApplications.Single().Folder = DeploymentFolder;
            settings.DeploymentApplications.ReActivate = Path.Combine(DeploymentFolder, "ReActivate.exe");

            service.StartDirect(Array.Empty<string>());
            Client = factory.CreateChannel();
        }

        internal string ArchiveFolder { get; }

        internal string DeploymentFolder { get; }

        internal IJaltaliaServerManager Client { get; }

        public void Dispose()
        {
            // Abort tears the client side down without a closing exchange, before the service it
            // talks to is stopped.
            factory.Abort();
            service.StopDirect();
            service.Dispose();
            Directory.Delete(root, true);
        }
    }

    /// <summary>The test classes share one host: it holds the port.</summary>
    [CollectionDefinition(Name)]
    public sealed class ServiceCollection : ICollectionFixture<RunningService>
    {
        internal const string Name = "Service";
    }

    [Collection(ServiceCollection.Name)]
    public class DataAccessServiceTests
    {
        private const string User = RunningService.User, App = RunningService.App, Archive = RunningService.Archive;
        private readonly RunningService host;
        private readonly IJaltaliaServerManager client;

        public DataAccessServiceTests(RunningService host)
        {
            this.host = host;
            client = host.Client;
        }

        [Fact]
        public void ServiceAnswersWithItsConfiguration()
        {
            Assert.Equal(SystemKind.Test, client.GetSystemKind(User, App));
            // The expected names and their order come from the service's configuration file.
            Assert.Equal(new[] { "Jaltalia", "Pg" }, client.GetDatabases(User, App).Select(database => database.Name));
        }

        /// <summary>Two servers, both this host, each call on a new channel.</summary>
        private sealed class TwoChannelsToTheHost : IJaltaliaServerManagerFactory
        {
            private readonly ChannelFactory<IJaltaliaServerManager> factory = new ChannelFactory<IJaltaliaServerManager>(
                new BasicHttpBinding { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = int.MaxValue }, "http://127.0.0.1:8801/DataAccess/JaltaliaServerManager.svc");

            /// <summary>
            /// Every channel handed out is recorded so the test can check afterwards that it was
            /// closed.
            /// </summary>
            internal List<ICommunicationObject> Channels { get; } = new List<ICommunicationObject>();

            /// <summary>
            /// An iterator, so a channel is created only when the caller moves on to it, and every
            /// new enumeration creates fresh channels.
            /// </summary>
            public IEnumerable<IJaltaliaServerManager> CreateJaltaliaServerManagers()
            {
                for (var server = 0; server < 2; server++)
                {
                    var channel = factory.CreateChannel();
                    Channels.Add((ICommunicationObject)channel);
                    yield return channel;
                }
            }
        }

        [Fact]
        public void MetadataProviderClosesTheChannelsItOpens()
        {
            var servers = new TwoChannelsToTheHost();
            // The factory is registered before any MetadataProvider is created below.
            MetadataProvider.Initialize(servers);

            Assert.Equal(new[] { "Pg" }, new MetadataProvider().GetDatabaseNames());
            Assert.Equal("orders", new MetadataProvider().GetMetaTable("Pg", "sales", "orders", null).Identifier.TableName);

            // Three channels in total is fewer than two per call, so one of the two calls stops
            // its enumeration early. Every channel opened must still end up closed.
            Assert.Equal(3, servers.Channels.Count);
            Assert.All(servers.Channels, channel => Assert.Equal(CommunicationState.Closed, channel.State));
        }

        [Fact]
        public void ArchiveFilesAreUploadedListedDownloadedAndDeleted()
        {
            // The path uses forward slashes and a subfolder that does not exist yet; the file must
            // appear under the archive folder.
            client.ArchiveUploadStream(new UploadArchiveFileRequest { UserIdentifier = User, ApplicationName = App, ArchiveName = Archive, FilePath = "letters/a.txt", Content = new MemoryStream(Encoding.UTF8.GetBytes("archived text")) });
            Assert.True(File.Exists(Path.Combine(host.ArchiveFolder, "letters", "a.txt")));

            // "archived text" is 13 ASCII characters, so 13 bytes in UTF-8.
            Assert.Equal(13, client.ArchiveGetFileInfo(User, App, Archive, "letters/a.txt").FileSize);
            // Listed paths use the platform's separator, hence Path.Combine. The search runs
            // recursively from the archive root with the pattern *.txt.
            Assert.Equal(new[] { Path.Combine("letters", "a.txt") }, client.ArchiveListFiles(User, App, Archive, string.Empty, "*.txt", true).Select(info => info.FilePath));
            using (var reader = new StreamReader(client.ArchiveDownloadStream(User, App, Archive, "letters/a.txt")))
            {
                Assert.Equal("archived text", reader.ReadToEnd());
            }

            client.ArchiveDeleteFile(User, App, Archive, "letters/a.txt");
            // A file that no longer exists gives null rather than a fault.
            Assert.Null(client.ArchiveGetFileInfo(User, App, Archive, "letters/a.txt"));
        }

        [Fact]
        public void PathsOutsideTheArchiveAreRefused()
        {
            // A parent step out of the archive is answered with a FaultException carrying
            // FaultDetail.
            Assert.Throws<FaultException<FaultDetail>>(() => client.ArchiveUploadStream(new UploadArchiveFileRequest { UserIdentifier = User, ApplicationName = App, ArchiveName = Archive, FilePath = "../outside.txt", Content = new MemoryStream(new byte[1]) }));
            // This is refused even though the target exists, because the deployment folder is a
            // sibling of the archive folder under the same root.
            Assert.Throws<FaultException<FaultDetail>>(() => client.ArchiveGetFileInfo(User, App, Archive, "../Deployment/Client.dll"));
            // Also makes sure the refused upload wrote nothing next to the archive folder.
            Assert.False(File.Exists(Path.Combine(host.ArchiveFolder, "..", "outside.txt")));
        }

        [Fact]
        public void DeploymentFilesAreListedAndDownloadedPlainAndCompressed()
        {
            var files = client.GetDependentFiles(User, App);
            Assert.Equal(new[] { "ReActivate.exe", "Client.dll" }, files.Select(file => file.Path));

            var expected = File.ReadAllText(Path.Combine(host.DeploymentFolder, "Client.dll"));
            // FileSize is in bytes, which matches the string length only because the file is
            // ASCII.
            Assert.Equal(expected.Length, files[1].FileSize);
            using (var reader = new StreamReader(client.DownloadFile(User, App, files[1], StreamOptions.None)))
            {
                Assert.Equal(expected, reader.ReadToEnd());
            }

            // With IsCompressed the service sends gzip data, which must unpack on the client to
            // the same text.
            using (var reader = new StreamReader(new GZipStream(client.DownloadFile(User, App, files[1], StreamOptions.IsCompressed), CompressionMode.Decompress)))
            {
                Assert.Equal(expected, reader.ReadToEnd());
            }
        }

        [Fact]
        public void DummyDataIsStreamedAndCancelOfAnUnknownIdIsIgnored()
        {
            // An id with no running query must be accepted without a fault.
            client.Cancel(User, App, "unknown");

            using (var stream = client.QueryDummyData(User, App, 3))
            using (var reader = DataAccessContract.CreateXmlReader(stream, DataAccessXmlVersion.Default))
            {
                // Asking for 3 dummy rows must give a document with exactly three Row elements.
                Assert.Equal(3, XDocument.Load(reader).Root.Descendants("Row").Count());
            }
        }
    }
}
