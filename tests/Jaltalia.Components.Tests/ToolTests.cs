using System.Diagnostics;
using System.Runtime.InteropServices;
using Jaltalia.Diagnostics;
using Jaltalia.Mocks;
using Jaltalia.Visualization;
using Xunit;

namespace Jaltalia.Components.Tests;

/// <summary>Method logging with performance counters, external processes and Graphviz output.</summary>
public class ToolTests
{
    [JaltaliaPerformanceCategory("Jaltalia Components Tests")]
    public enum TestMethod
    {
        AllMethods,
        [JaltaliaPerformanceCounter("Load calls")]
        Load,
    }

    [Fact]
    public void Method_logger_logs_start_and_result_and_counts_calls()
    {
        LogMock.Initialize();
        var before = JaltaliaPerformanceCounterValue("Load calls");

        using (var methodLogger = MethodLogger.Get(TestMethod.Load, new JaltaliaLog("MethodLoggerTest"), 42))
            methodLogger.LogResult("done");

        var messages = LogMock.GetLogMessages(all: true);
        Assert.Contains(messages, message => message.StartsWith("Starting: Load(") && message.Contains("42"));
        Assert.Contains(messages, message => message.StartsWith("Finishing: Load(") && message.Contains("done"));
        Assert.Equal(before + 1, JaltaliaPerformanceCounterValue("Load calls"));
    }

    private static long JaltaliaPerformanceCounterValue(string counterName)
    {
        if (!PerformanceCounterCategory.Exists("Jaltalia Components Tests"))
            return 0;
        using var counter = new PerformanceCounter("Jaltalia Components Tests", counterName, string.Empty, true);
        return counter.RawValue;
    }

    [Fact]
    public void Process_output_is_collected_and_a_wrong_exit_code_throws()
    {
        var windows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        var output = ProcessHelper.Execute(windows ? "cmd" : "sh", windows ? "/c echo hello" : "-c \"echo hello\"");

        Assert.Equal("hello", output.Single().Trim());
        Assert.Throws<InvalidOperationException>(() => ProcessHelper.Execute(windows ? "cmd" : "sh", windows ? "/c exit 3" : "-c \"exit 3\""));
    }

    [Fact]
    public void Graph_is_written_as_dot_text()
    {
        var graph = new Graph("Orders");
        graph.NodeAttributes.Add(new Shape(ShapeType.Ellipse));
        graph.Add(new Node("new", new TextLabel("New \"order\"")));
        graph.Add(new Edge("new", "done", new TextLabel("ship"), new LineColor(GraphColor.Blue), new EdgeStyle(EdgeStyleType.Dashed, EdgeStyleType.Bold)));

        var dot = graph.ToString();

        Assert.StartsWith("digraph \"Orders\" {", dot);
        Assert.Contains("node [shape=\"ellipse\"];", dot);
        Assert.Contains("\"new\" [label=\"New \\\"order\\\"\"];", dot);
        Assert.Contains("\"new\" -> \"done\" [label=\"ship\", color=\"blue\", style=\"dashed,bold\"];", dot);
        Assert.EndsWith("}" + Environment.NewLine, dot);
    }
}
