/*
 * Tests of the diagnostics helpers. The log wrapper is checked through LogMock, and the query
 * tracer through its static event. The configuration sections, environment helper and resource
 * texts are checked by reading them directly. xUnit never runs two tests of the "Log" collection
 * at once. Each logging test calls LogMock.Initialize first and reads the mock's messages or
 * exceptions only after it has logged.
 */
using System.Configuration;
using System.Runtime.InteropServices;
using Jaltalia.Configuration;
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Mocks;
using Xunit;

namespace Jaltalia.Components.Tests;

/// <summary>Logging, configuration sections, environment info and resources.</summary>
[Collection("Log")]
public class DiagnosticsTests
{
    [Fact]
    public void Logger_writes_through_the_configured_appender_and_masks_passwords()
    {
        LogMock.Initialize();
        var logger = new JaltaliaLog(typeof(DiagnosticsTests));

        // Password content is expected to be masked with one star per character, so secret (six
        // characters) becomes six stars and x in the last message becomes one star.
        logger.Info("<Logon><User>bob</User><Password>secret</Password></Logon>");
        // The masked value comes from a format argument, so masking applies to the formatted text.
        // The ApiKey value k-123 is expected as three stars, while bob outside the element stays
        // as it is.
        logger.WarnFormat("<ApiKey>{0}</ApiKey> for {1}", "k-123", "bob");
        logger.Debug("plain text");
        logger.Info("<Password>x</Password>");

        var messages = LogMock.GetLogMessages(all: true);
        Assert.Contains("<Logon><User>bob</User><Password>******</Password></Logon>", messages);
        Assert.Contains("<ApiKey>***</ApiKey> for bob", messages);
        Assert.Contains("plain text", messages);
        Assert.Contains("<Password>*</Password>", messages);
        // The check runs over every collected message, so the secret showing up in any line fails
        // the test.
        Assert.DoesNotContain(messages, message => message.Contains("secret"));
    }

    [Fact]
    public void Logger_keeps_the_exception_of_an_error()
    {
        LogMock.Initialize();
        var exception = new InvalidOperationException("broken");

        // The exception is passed apart from the format arguments. The assertion requires the mock
        // to keep that same instance.
        new JaltaliaLog("Errors").ErrorFormat(exception, "failed {0}", 1);

        Assert.Contains(exception, LogMock.GetLogExceptions());
    }

    [Fact]
    public void Query_objects_trace_reports_the_time_its_calls_took()
    {
        var durations = new List<TimeSpan>();
        EventHandler<QueryObjectsTraceEventArgs> handler = (sender, e) => durations.Add(e.Duration);
        // The event is static, so the handler is removed in finally; otherwise it would keep
        // collecting durations in later tests.
        QueryObjectsTracer.OnQueryObjectsTrace += handler;
        try
        {
            var tracer = new QueryObjectsTracer();
            var orders = new[] { new QueryObjectsParameter { TableName = "Orders" } };
            // Only this call is slow: BeginTrace and EndTrace bracket a 300 ms sleep.
            tracer.BeginTrace(orders);
            Thread.Sleep(300);
            tracer.EndTrace();
            // Nine quick calls for Orders and one for Customers follow. Since durations must hold
            // exactly one entry, none of them may raise the event.
            for (var call = 1; call < 10; call++)
            {
                tracer.BeginTrace(orders);
                tracer.EndTrace();
            }
            tracer.BeginTrace(new[] { new QueryObjectsParameter { TableName = "Customers" } });
            tracer.EndTrace();
        }
        finally
        {
            QueryObjectsTracer.OnQueryObjectsTrace -= handler;
        }

        // Single fails on zero or several events. The upper bound of 1500 ms leaves room for a
        // slow machine.
        Assert.InRange(durations.Single(), TimeSpan.FromMilliseconds(300), TimeSpan.FromMilliseconds(1500));
    }

    [Fact]
    public void Client_section_is_read_from_the_config_file_with_defaults_for_missing_values()
    {
        Assert.True(JaltaliaClientConfigurationSection.IsAvailable);
        var settings = JaltaliaClientConfigurationSection.Settings;

        Assert.Equal(20, settings.MaximumConnectionPoolSize);
        Assert.Equal(30, settings.WcfMaxDuration);
        Assert.True(settings.WcfLogDetails);
    }

    [Fact]
    public void Missing_section_is_reported()
    {
        Assert.False(KafkaConfigurationSection.IsAvailable);
        // Reading Settings of an absent section throws rather than giving defaults.
        Assert.Throws<ConfigurationErrorsException>(() => KafkaConfigurationSection.Settings);
    }

    [Fact]
    public void Environment_describes_this_machine()
    {
        var expected = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? OperatingSystemName.Windows : OperatingSystemName.Linux;

        Assert.Equal(expected, EnvironmentHelper.OperatingSystem);
        Assert.False(string.IsNullOrEmpty(EnvironmentHelper.LocalIpAddress));
        Assert.NotEqual(Guid.Empty, EnvironmentHelper.NewGuid(true));
        Assert.NotEqual(EnvironmentHelper.NewGuid(true), EnvironmentHelper.NewGuid(true));
        Assert.True(EnvironmentHelper.IsTrustedIp("172.16.0.1"));
        Assert.False(EnvironmentHelper.IsTrustedIp("172.217.0.1"));
    }

    [Fact]
    public void Resources_are_embedded_with_their_texts()
    {
        // Texts are compared word for word, so editing a resource breaks these checks.
        Assert.Equal("The method must only be called when a specific condition is met.", JaltaliaErrors.MethodNotCalled);
        Assert.Equal("Read timeout for stream exceeded.", JaltaliaErrors.StreamReadTimeout);
        Assert.Equal("Installing performance counters..", LogMessages.InstallingPerformanceCounters);
    }
}
