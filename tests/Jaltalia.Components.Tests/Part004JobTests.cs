/*
 * Drives the mail, HTTP, read-only, permission, image and report components against in-process
 * servers and mocks: a loopback SMTP server, an HttpListener on a free port, control and
 * binding-source mocks, and printing mocks with a recording archive. The mail, read-only and
 * report test classes set static component state in their constructors, and xUnit builds a fresh
 * instance for every test. The SMTP server and the HTTP listener each serve on a background task
 * started in their constructors. Disposing them stops the listener, and the exceptions that this
 * raises end their loops quietly.
 */
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using Jaltalia.Drawing;
using Jaltalia.Gui;
using Jaltalia.Gui.Internal;
using Jaltalia.Internal;
using Jaltalia.Mail;
using Jaltalia.Mail.Internal;
using Jaltalia.Mocks;
using Jaltalia.Mocks.DataBinding;
using Jaltalia.Mocks.Printing;
using Jaltalia.Printing;
using Jaltalia.Security;
using Jaltalia.Security.Internal;
using Jaltalia.Web;
using Xunit;

namespace Jaltalia.Components.Tests;

/// <summary>A loopback SMTP server: answers the dialogue, records each message (envelope and data), answers RCPT with the given reply.</summary>
internal sealed class LoopbackSmtpServer : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port, which Port reads back from LocalEndpoint once Start
    /// has run.
    /// </summary>
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);
    /// <summary>
    /// Sent for every RCPT command; the refusal test passes a 550 reply, after which nothing
    /// reaches Messages.
    /// </summary>
    private readonly string recipientReply;
    /// <summary>
    /// One entry per completed DATA section: the envelope's MAIL and RCPT lines followed by the
    /// data lines. The queue is concurrent because the accept task fills it while the test thread
    /// reads it.
    /// </summary>
    internal readonly ConcurrentQueue<string> Messages = new();

    /// <summary>
    /// Start runs before the accept task, so Port is ready when the constructor returns and early
    /// connections wait in the listen backlog.
    /// </summary>
    internal LoopbackSmtpServer(string recipientReply = "250 OK")
    {
        this.recipientReply = recipientReply;
        listener.Start();
        Task.Run(AcceptAsync);
    }

    internal int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>
    /// Clients are served one after another on this single task. An IOException, such as a read
    /// timing out or a client dropping, ends only that client, while a stopped listener ends the
    /// loop.
    /// </summary>
    private async Task AcceptAsync()
    {
        try
        {
            while (true)
            {
                using var client = await listener.AcceptTcpClientAsync();
                try { Serve(client); } catch (IOException) { }
            }
        }
        catch (Exception exception) when (exception is ObjectDisposedException or SocketException) { }
    }

    private void Serve(TcpClient client)
    {
        // Ten-second timeouts keep a stalled client from holding the only serving task; a timeout
        // surfaces as the IOException caught in AcceptAsync.
        client.ReceiveTimeout = client.SendTimeout = 10000;
        using var stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        // SMTP lines end in CR LF, and AutoFlush sends each reply at once because the client waits
        // for it before its next command.
        var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
        var message = new StringBuilder();
        writer.WriteLine("220 localhost SMTP");
        // ReadLine returns null when the client closes the connection, which ends the session
        // without a QUIT.
        for (string? line; (line = reader.ReadLine()) != null;)
        {
            // The verb is the first four characters in upper case, so "rcpt TO:<x>" becomes RCPT;
            // a line shorter than four characters is compared whole and unchanged.
            var command = line.Length < 4 ? line : line.Substring(0, 4).ToUpperInvariant();
            // Envelope lines are recorded before any reply is chosen, so a refused RCPT still sits
            // in the builder; only DATA moves the builder into the queue.
            if (command is "MAIL" or "RCPT")
                message.AppendLine(line);
            // Only RCPT gets the configurable reply; EHLO gets a one-line greeting, and any other
            // verb, MAIL included, gets a plain 250 OK.
            if (command == "RCPT")
                writer.WriteLine(recipientReply);
            else if (command == "DATA")
            {
                writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                // Data runs to the lone "." line, and a line starting with ".." loses its first
                // dot, undoing SMTP dot-stuffing. If the client closes mid-data the loop also
                // ends, and what arrived is still queued.
                for (string? data; (data = reader.ReadLine()) != null && data != ".";)
                    message.AppendLine(data.StartsWith("..", StringComparison.Ordinal) ? data.Substring(1) : data);
                // The message is queued before the 250 reply, so a client that waits for that
                // reply finds the message in Messages once its send returns.
                Messages.Enqueue(message.ToString());
                // Clearing lets a second message on the same connection start with an empty
                // envelope.
                message.Clear();
                writer.WriteLine("250 Queued");
            }
            else if (command == "QUIT")
            {
                writer.WriteLine("221 Bye");
                // Returning disposes the stream here and the client in AcceptAsync, which closes
                // the connection.
                return;
            }
            else
                writer.WriteLine(command == "EHLO" ? "250 localhost" : "250 OK");
        }
    }

    public void Dispose() => listener.Stop();
}

/// <summary>Part 004: mail through SmtpMailer to a loopback SMTP server; the subject prefix reads the system kind through the data access mocks.</summary>
public sealed class Part004MailTests : IDisposable
{
    /// <summary>
    /// Because xUnit creates an instance per test, the mocks are set up before and removed after
    /// every test in this class.
    /// </summary>
    public Part004MailTests() => MockHelper.InitializeDataAccessMocks<Part004MailTests>();

    public void Dispose()
    {
        SmtpMailer.Cleanup();
        MockHelper.CleanupDataAccessMocks();
    }

    private static void UseSmtpServer(int port, params string[] hosts)
    {
        SmtpMailer.OverrideDefaultConfiguration(hosts, "mailer", "secret");
        // Every client the factory creates gets the loopback server's port and a ten-second
        // timeout; the hosts list decides which addresses are tried, in order.
        SmtpMailer.Initialize(() => new JaltaliaSmtpClient { Port = port, Timeout = 10000 });
    }

    private static SmtpMailer CreateMailer(int port, params string[] hosts)
    {
        UseSmtpServer(port, hosts);
        // The two recipients are separated by a semicolon, and the first test expects each to
        // arrive as its own RCPT command.
        return new SmtpMailer { From = "app@example.test", To = "ada@example.test; bob@example.test", Subject = "Invoice", Body = "Total: 42" };
    }

    [Fact]
    public void Mail_reaches_the_smtp_server_with_the_system_kind_in_its_subject()
    {
        using var server = new LoopbackSmtpServer();
        // The mailer is disposed before the assertions. Single shows that both recipients share
        // one message rather than getting one each.
        using (var mailer = CreateMailer(server.Port, "127.0.0.1"))
        {
            mailer.AddAttachment("total.txt", Encoding.ASCII.GetBytes("42"));
            mailer.Send();
        }

        var message = Assert.Single(server.Messages);
        Assert.Contains("RCPT TO:<ada@example.test>", message);
        Assert.Contains("RCPT TO:<bob@example.test>", message);
        Assert.Contains("Subject: Test: Invoice", message);
        Assert.Contains("total.txt", message);
    }

    [Fact]
    public void Mail_goes_to_the_next_host_when_the_first_is_unreachable()
    {
        using var server = new LoopbackSmtpServer();
        // The listener is bound only to IPAddress.Loopback, so the other loopback address listed
        // first refuses the connection on that port and the mailer moves on to the second host.
        using (var mailer = CreateMailer(server.Port, "127.0.0.2", "127.0.0.1"))
        {
            mailer.Send();
        }

        Assert.Single(server.Messages);
    }

    [Fact]
    public void Mail_refused_by_every_host_throws_with_the_hosts_errors()
    {
        // Every RCPT gets a permanent refusal, so no DATA section is queued, and the error names
        // the host that refused.
        using var server = new LoopbackSmtpServer("550 No such user");
        using var mailer = CreateMailer(server.Port, "127.0.0.1");

        var exception = Assert.Throws<SmtpException>(mailer.Send);
        Assert.Contains("127.0.0.1", exception.Message);
        Assert.Empty(server.Messages);
    }

    [Fact]
    public void A_call_over_the_limit_is_refused_though_the_error_mail_fails()
    {
        int port;
        // The server is disposed at once, which leaves a port with nothing listening, so any mail
        // sent there fails.
        using (var server = new LoopbackSmtpServer())
            port = server.Port;
        UseSmtpServer(port, "127.0.0.1");
        // A one-minute window with a limit of one, plus the two addresses that the error mail
        // uses.
        var counter = new LimitCounter("logons", TimeSpan.FromMinutes(1), 1, "app@example.test", "ops@example.test");

        counter.Increment("ann");
        // The second call exceeds the limit, and the failing error mail must not replace the
        // QuotaExceededException.
        Assert.Throws<System.ServiceModel.QuotaExceededException>(() => counter.Increment("ann"));
    }
}

/// <summary>Part 004: HTTP calls through JaltaliaWebClient and HttpWebRequestExtensions to a loopback HttpListener.</summary>
public sealed class Part004HttpTests : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly string prefix;

    public Part004HttpTests()
    {
        // A TcpListener on port 0 finds a free port and then releases it for HttpListener, whose
        // prefixes need an explicit port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Task.Run(ServeAsync);
    }

    /// <summary>
    /// Runs until Dispose closes the listener, and the exceptions that the close raises end the
    /// loop.
    /// </summary>
    private async Task ServeAsync()
    {
        try
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                // Each request is answered on its own task, so the three-second /slow handler does
                // not hold up other requests.
                _ = Task.Run(() => Answer(context));
            }
        }
        catch (Exception exception) when (exception is ObjectDisposedException or HttpListenerException or InvalidOperationException) { }
    }

    private static void Answer(HttpListenerContext context)
    {
        // A client that has already given up, as the timed-out /slow request has, makes the write
        // fail, and such errors are swallowed.
        try
        {
            var request = context.Request;
            var response = context.Response;
            string text;
            switch (request.Url.AbsolutePath)
            {
                case "/login":
                    // Path "/" makes the client send the cookie back on the later /whoami request.
                    response.Cookies.Add(new Cookie("session", "s42", "/"));
                    text = "welcome";
                    break;
                case "/whoami":
                    // A request without the session cookie reads "nobody", which is how the test
                    // shows that a second client does not share the first one's cookie.
                    text = request.Cookies["session"]?.Value ?? "nobody";
                    break;
                case "/echo":
                    // The reply is the method name, a space and the raw body, so an empty GET
                    // gives "GET ".
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        text = request.HttpMethod + " " + reader.ReadToEnd();
                    break;
                case "/slow":
                    // Three seconds, well beyond the 500 ms timeout of the timeout test.
                    Thread.Sleep(3000);
                    text = "late";
                    break;
                default:
                    response.StatusCode = 404;
                    text = "missing";
                    break;
            }

            // The echo names no charset: UTF-8 is the reader's default then.
            response.ContentType = request.Url.AbsolutePath == "/echo" ? "text/plain" : "text/plain; charset=utf-8";
            var bytes = Encoding.UTF8.GetBytes(text);
            // HttpListener sends the headers with the first write, so the length must be set
            // before the body is written.
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
        catch (Exception exception) when (exception is HttpListenerException or IOException or ObjectDisposedException) { }
    }

    /// <summary>
    /// Closing the listener also ends ServeAsync.
    /// </summary>
    public void Dispose() => listener.Close();

    [Fact]
    public void Web_client_downloads_and_keeps_its_cookies()
    {
        using var client = new JaltaliaWebClient { Timeout = TimeSpan.FromSeconds(10) };

        Assert.Equal("welcome", client.DownloadString(prefix + "login"));
        // The same client sends back the session cookie it got from /login, while a separate
        // instance does not have it.
        Assert.Equal("s42", client.DownloadString(prefix + "whoami"));
        using var stranger = new JaltaliaWebClient { Timeout = TimeSpan.FromSeconds(10) };
        Assert.Equal("nobody", stranger.DownloadString(prefix + "whoami"));
    }

    [Fact]
    public void Request_extensions_get_and_post_utf8_text()
    {
        // A request object serves one exchange, so each call builds a new one aimed at /echo.
        HttpWebRequest Create() { var request = (HttpWebRequest)WebRequest.Create(prefix + "echo"); request.Timeout = 10000; return request; }

        Assert.Equal("GET ", Create().GetString());
        // The non-ASCII text survives the round trip only if it is both sent and read as UTF-8.
        Assert.Equal("POST Grüße", Create().PostString("Grüße"));
    }

    [Fact]
    public void Only_a_timeout_becomes_a_timeout_exception()
    {
        using var client = new JaltaliaWebClient { Timeout = TimeSpan.FromMilliseconds(500) };

        // The 500 ms timeout expires during the server's three-second sleep, and the WebException
        // is kept as the inner exception.
        var timeout = Assert.Throws<TimeoutException>(() => client.DownloadString(prefix + "slow"));
        Assert.IsType<WebException>(timeout.InnerException);
        // A 404 is an answered request rather than a timeout, so it stays a WebException whose
        // response carries the status.
        var notFound = Assert.Throws<WebException>(() => client.DownloadData(prefix + "nothing"));
        Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)notFound.Response!).StatusCode);
    }
}

/// <summary>A type controller: developers who know COBOL are read-only; FreakLevel is read-only while no language is known.</summary>
public sealed class DeveloperReadOnlyController : ReadOnlyControllerBase<Developer>
{
    /// <summary>
    /// The whole record turns read-only once its language list contains COBOL, which the
    /// whole-record test adds.
    /// </summary>
    public override bool IsReadOnly(Developer entity) => entity.ProgrammingLanguages.Contains("COBOL");

    public override void AddReadOnlyProperties(Developer entity, ICollection<IMemberInfo> properties)
    {
        // The trigger test sees FreakLevel locked for a new record and writable again after a
        // language is added.
        if (entity.ProgrammingLanguages.Count == 0)
            properties.Add(Developer.FreakLevelMemberInfo);
    }
}

public sealed class LockedDeveloperController(Developer developer) : ReadOnlyInstanceControllerBase<Developer>(developer)
{
    /// <summary>
    /// Always true, so the one record given to the constructor is read-only while the controller
    /// lives, and disposing the controller lifts the lock.
    /// </summary>
    protected override bool IsReadOnly => true;
}

/// <summary>
/// The only member is checked through PermissionContext.CheckGlobalPermission in the permission
/// test.
/// </summary>
[GlobalPermission]
public enum ShopPermission { Refund }

/// <summary>
/// A provider for one fixed user with both collection arguments empty; the test expects the global
/// refund check to be refused for that user.
/// </summary>
public sealed class AnnsPermissionProvider() : PermissionProviderBase(new PermissionProviderConfiguration(new UserInformation(7, "ann", "Ann", "ann@example.test", null), [], []));

/// <summary>Part 004: read-only rules of records for the GUI (controllers, instance controllers, triggers) and the global permission check.</summary>
public class Part004ReadOnlyTests
{
    /// <summary>
    /// Resets the permission context before every test, including the one that then installs its
    /// own storage.
    /// </summary>
    public Part004ReadOnlyTests() => PermissionContext.Initialize();

    private static (IReadOnlyTrigger Trigger, ControlInfoMock Skill, ControlInfoMock FreakLevel) CreateTrigger(Developer developer)
    {
        // Both controls start writable, so any read-only state afterwards comes from Execute.
        var skill = new ControlInfoMock("Skill", false);
        var freakLevel = new ControlInfoMock("FreakLevel", false);
        // The trigger applies the rules of the binding source's Current record to the two
        // controls.
        var trigger = ReadOnlyTriggerFactory.CreateReadOnlyTrigger(new BindingSourceMock { Current = developer }, new IControlInfo[] { skill, freakLevel });
        return (trigger, skill, freakLevel);
    }

    [Fact]
    public void Trigger_sets_controls_read_only_from_the_record_and_its_controllers()
    {
        var developer = new Developer();
        var (trigger, skill, freakLevel) = CreateTrigger(developer);
        var changes = 0;
        trigger.StateChanged += (_, _) => changes++;

        trigger.Execute();
        Assert.False(skill.IsReadOnly);
        Assert.True(freakLevel.IsReadOnly);

        developer.AddProgrammingLanguage("C#");
        developer.MarkPropertyAsReadOnly(Developer.SkillMemberInfo);
        // Adding a language and marking Skill read-only raise StateChanged once between them, and
        // the controls keep their old state until Execute runs again.
        Assert.Equal(1, changes);
        trigger.Execute();
        Assert.True(skill.IsReadOnly);
        Assert.False(freakLevel.IsReadOnly);

        trigger.Dispose();
        Assert.Throws<ObjectDisposedException>(trigger.Execute);
    }

    [Fact]
    public void A_record_read_only_as_a_whole_locks_every_member()
    {
        var developer = new Developer();
        developer.AddProgrammingLanguage("COBOL");
        var (trigger, skill, freakLevel) = CreateTrigger(developer);

        trigger.Execute();
        Assert.True(developer.IsReadOnlyInGui());
        Assert.True(skill.IsReadOnly && freakLevel.IsReadOnly);
        // Every member is read-only, listed in the same order that GetAllMembers gives.
        Assert.Equal(developer.GetAllMembers(), developer.GetReadOnlyProperties());
    }

    [Fact]
    public void Instance_controller_applies_to_its_record_only_until_disposed()
    {
        var locked = new Developer();
        var other = new Developer();
        locked.AddProgrammingLanguage("C#");
        other.AddProgrammingLanguage("C#");

        using (new LockedDeveloperController(locked))
        {
            Assert.True(locked.IsReadOnlyInGui());
            Assert.False(other.IsReadOnlyInGui());
            Assert.True(locked.IsPropertyReadOnly(Developer.SkillMemberInfo));
        }

        Assert.False(locked.IsReadOnlyInGui());
        Assert.True(locked.IsPropertyWritable(Developer.SkillMemberInfo));
    }

    [Fact]
    public void A_missing_global_permission_is_refused_naming_the_user()
    {
        // Replaces the default context from the constructor with storage backed by the fixed-user
        // provider.
        PermissionContext.Initialize(new WinAppPermissionStorage(new AnnsPermissionProvider()));

        var exception = Assert.Throws<UnauthorizedAccessException>(() => PermissionContext.CheckGlobalPermission(ShopPermission.Refund, DBNull.Value));
        Assert.Contains("ann@example.test", exception.Message);
    }

    [Fact]
    public void A_source_without_editable_records_gets_the_idle_trigger()
    {
        var control = new ControlInfoMock("Name", false);
        // A list of strings holds no editable records, so the factory returns a trigger that
        // leaves the controls alone and never calls SetReadOnly.
        var trigger = ReadOnlyTriggerFactory.CreateReadOnlyTrigger(new BindingSourceMock { Current = "text", ListItemType = typeof(string) }, new IControlInfo[] { control });

        trigger.Execute();
        Assert.False(control.IsReadOnly);
        Assert.Equal(0, control.CallsIntoSetReadOnly);
    }
}

/// <summary>Part 004: JPEG scaling and EXIF metadata.</summary>
public class Part004ImageTests
{
    private static void SetProperty(Image image, int id, short type, byte[] value)
    {
        // PropertyItem has no public constructor, so an uninitialized instance is filled field by
        // field before it is set on the image.
        var item = (PropertyItem)FormatterServices.GetUninitializedObject(typeof(PropertyItem));
        item.Id = id;
        item.Type = type;
        item.Len = value.Length;
        item.Value = value;
        image.SetPropertyItem(item);
    }

    /// <summary>libgdiplus takes property items only on images of a format that holds them, so the bitmap is a JPEG.</summary>
    private static Image CreateJpeg()
    {
        // The stream stays undisposed because Image.FromStream needs it open for the image's
        // lifetime.
        var stream = new MemoryStream();
        using (var bitmap = new Bitmap(8, 8))
            bitmap.Save(stream, ImageFormat.Jpeg);
        return Image.FromStream(stream);
    }

    private static byte[] Text(string text) => Encoding.ASCII.GetBytes(text + "\0");

    /// <summary>
    /// Each value becomes four bytes in the machine's byte order, and consecutive pairs are read as
    /// numerator and denominator, so (1234, 100) is 12.34.
    /// </summary>
    private static byte[] Rationals(params uint[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

    [Fact]
    public void Image_is_scaled_to_a_jpeg_on_its_longer_side()
    {
        using var landscape = new Bitmap(400, 300);
        using var portrait = new Bitmap(300, 400);

        // Scale returns encoded bytes. Scaling 400 x 300 so its longer side is 100 gives 100 x 75,
        // and the portrait becomes 75 x 100.
        using var scaledLandscape = Image.FromStream(new MemoryStream(landscape.Scale(100, 80)));
        using var scaledPortrait = Image.FromStream(new MemoryStream(portrait.Scale(100, 80)));

        Assert.Equal(ImageFormat.Jpeg.Guid, scaledLandscape.RawFormat.Guid);
        Assert.Equal(new Size(100, 75), scaledLandscape.Size);
        Assert.Equal(new Size(75, 100), scaledPortrait.Size);
    }

    [Fact]
    public void Metadata_reads_camera_dates_and_gps_position()
    {
        using var image = CreateJpeg();
        // Type 2 goes with the Text helper and 5 with Rationals; EquipmentModel is never set, so
        // it reads null.
        SetProperty(image, 0x10F, 2, Text("Maker"));
        SetProperty(image, 0x9003, 2, Text("2021:06:30 14:05:00"));
        SetProperty(image, 0x1, 2, Text("S"));
        // 48 + 30/60 + 36/3600 = 48.51, negated because the reference text set before it is S.
        SetProperty(image, 0x2, 5, Rationals(48, 1, 30, 1, 36, 1));
        SetProperty(image, 0x3, 2, Text("W"));
        // 10 + 15/60 + 0 = 10.25, negated for W.
        SetProperty(image, 0x4, 5, Rationals(10, 1, 15, 1, 0, 1));
        SetProperty(image, 0x5, 1, new byte[] { 1 });
        // 1234/100 = 12.34, and the reference byte 1 set just before makes the altitude negative.
        SetProperty(image, 0x6, 5, Rationals(1234, 100));
        SetProperty(image, 0x1D, 2, Text("2021:06:30"));
        // Together with the date stamp set just before, the rationals 12, 30 and 15 form a UTC
        // timestamp at 12:30:15.
        SetProperty(image, 0x7, 5, Rationals(12, 1, 30, 1, 15, 1));

        var metadata = new ImageMetadata(image);

        Assert.Equal("Maker", metadata.EquipmentMaker);
        Assert.Null(metadata.EquipmentModel);
        Assert.Equal(new DateTime(2021, 6, 30, 14, 5, 0), metadata.DateTaken);
        Assert.Equal(-48.51m, metadata.Latitude);
        Assert.Equal(-10.25m, metadata.Longitude);
        Assert.Equal(-12.34m, metadata.Altitude);
        Assert.Equal(new DateTime(2021, 6, 30, 12, 30, 15, DateTimeKind.Utc), metadata.GpsDateTime);
        Assert.Equal(DateTimeKind.Utc, metadata.GpsDateTime!.Value.Kind);
    }

    [Fact]
    public void Malformed_metadata_counts_as_missing()
    {
        using var image = CreateJpeg();
        // This date is not in the colon-separated form that the first test uses.
        SetProperty(image, 0x9003, 2, Text("30.06.2021"));
        SetProperty(image, 0x1, 2, Text("N"));
        // 91 degrees lies beyond the 90 that a latitude can reach.
        SetProperty(image, 0x2, 5, Rationals(91, 1, 0, 1, 0, 1));
        SetProperty(image, 0x3, 2, Text("E"));
        // The longitude's degrees have a zero denominator.
        SetProperty(image, 0x4, 5, Rationals(10, 0, 0, 1, 0, 1));
        // The reference byte is 2, where the first test used 1.
        SetProperty(image, 0x5, 1, new byte[] { 2 });
        // No GPS time or date stamp is set, so GpsDateTime has nothing to read.
        SetProperty(image, 0x6, 5, Rationals(5, 1));

        var metadata = new ImageMetadata(image);

        Assert.Null(metadata.DateTaken);
        Assert.Null(metadata.Latitude);
        Assert.Null(metadata.Longitude);
        Assert.Null(metadata.Altitude);
        Assert.Null(metadata.GpsDateTime);
    }
}

/// <summary>
/// Parcel implements this interface, so the report registered for the interface serves it.
/// </summary>
public interface IShipment { }

public sealed class Invoice { }

public sealed class Parcel : IShipment { }

/// <summary>
/// No report names this type, so printing it fails.
/// </summary>
public sealed class Unprintable { }

/// <summary>
/// No layout name is given, and GetLayouts lists this report's layout as the empty string.
/// </summary>
[Report(typeof(Invoice))]
public sealed class InvoiceReport : ReportMockBase { }

[Report(typeof(Invoice), "Summary")]
public sealed class InvoiceSummaryReport : ReportMockBase { }

[Report(typeof(IShipment))]
public sealed class ShipmentReport : ReportMockBase { }

public sealed class ArchiveRecorder : IReportArchiveProvider
{
    /// <summary>
    /// Records each Archive call in order, paired with the report that printed it.
    /// </summary>
    internal readonly List<(object Printable, IJaltaliaReport Report)> Archived = new();

    public void Archive(object printable, IJaltaliaReport report) => Archived.Add((printable, report));
}

/// <summary>Part 004: ReportManager with the attribute-based provider and the printing mocks.</summary>
public class Part004ReportTests
{
    private readonly ArchiveRecorder archive = new();

    public Part004ReportTests()
    {
        // LastReport is static on the mock base, so it is cleared before each test.
        ReportMockBase.Reset();
        ReportManager.Initialize(new AttributeBasedReportProviderMock(), archive);
    }

    [Fact]
    public void Report_is_printed_with_its_copies_and_printer_and_archived()
    {
        var invoice = new Invoice();

        // Two parameters, two copies and a printer name, with Print returning true on success.
        Assert.True(ReportManager.Print(invoice, new[] { "a", "b" }, 2, "Printer 1"));

        var report = Assert.IsType<InvoiceReport>(ReportMockBase.LastReport);
        Assert.Equal(PrintResult.WasPrinted, report.PrintResult);
        Assert.Equal((2, "Printer 1", 2), (report.Copies, report.PrinterName, report.ParameterCount));
        // The invoice is archived exactly once, with the same invoice and report instance.
        Assert.Equal((invoice, (IJaltaliaReport)report), Assert.Single(archive.Archived));
    }

    [Fact]
    public void Layout_and_interface_choose_the_report()
    {
        Assert.True(ReportManager.Preview(new Invoice(), "Summary"));
        Assert.Equal(PrintResult.WasPreviewed, Assert.IsType<InvoiceSummaryReport>(ReportMockBase.LastReport).PrintResult);

        Assert.True(ReportManager.Print(new Parcel()));
        Assert.IsType<ShipmentReport>(ReportMockBase.LastReport);

        // The layouts are sorted before comparing, so the test does not depend on the order
        // GetLayouts returns.
        Assert.Equal(new[] { "", "Summary" }, ReportManager.GetLayouts(typeof(Invoice)).OrderBy(layout => layout));
    }

    [Fact]
    public void Printing_without_a_matching_report_fails()
    {
        Assert.Throws<InvalidOperationException>(() => ReportManager.Print(new Unprintable()));
        Assert.Throws<InvalidOperationException>(() => ReportManager.Print(new Invoice(), "Missing"));
        Assert.Throws<ArgumentNullException>(() => ReportManager.Print(null!));
        // None of the failed calls archived anything.
        Assert.Empty(archive.Archived);
    }
}
