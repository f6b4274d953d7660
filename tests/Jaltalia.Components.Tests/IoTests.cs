/*
 * Exercises the I/O helpers against real temporary files and streams: compressing GZipReadStream,
 * ParallelReadWriteStream timeout and writer-to-reader handoff, FileFinder, CsvStreamReader and
 * IniFileReader. xUnit creates a new instance for each test, so each test gets its own folder from
 * the constructor, which Dispose deletes recursively afterwards. Write puts test files into that
 * folder.
 */
using System.IO.Compression;
using System.Text;
using Jaltalia.Configuration;
using Jaltalia.Io;
using Jaltalia.Io.Compression.Streams;
using Xunit;

namespace Jaltalia.Components.Tests;

/// <summary>Compressing read streams, file search, CSV and INI reading.</summary>
public sealed class IoTests : IDisposable
{
    /// <summary>
    /// The GUID in "N" format has no hyphens and makes the folder unique, so runs never share
    /// files.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "jaltalia-io-" + Guid.NewGuid().ToString("N"));

    public IoTests() => Directory.CreateDirectory(folder);

    public void Dispose() => Directory.Delete(folder, true);

    private string Write(string name, string content)
    {
        var path = Path.Combine(folder, name);
        // Creates the parent folder so nested names such as sub/d.txt work; an existing folder is
        // left as is.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, content);
        return path;
    }

    [Fact]
    public void GZip_read_stream_compresses_while_it_is_read()
    {
        // Only 97 distinct numbers repeat over 20000 entries, so the input compresses far better
        // than the tenfold limit checked below.
        var data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Range(0, 20000).Select(i => $"line {i % 97};")));
        var unzipped = new MemoryStream();
        long compressedLength;

        using (var compressed = new MemoryStream())
        {
            // The gzip bytes are produced while the stream is read, so copying it out is the whole
            // compression step.
            using (var zipStream = new GZipReadStream(new MemoryStream(data), 4096))
                zipStream.CopyTo(compressed);
            compressedLength = compressed.Length;
            // Rewinds so the decompression round trip proves the output is valid gzip of exactly
            // the input.
            compressed.Position = 0;
            using (var unzip = new GZipStream(compressed, CompressionMode.Decompress))
                unzip.CopyTo(unzipped);
        }

        Assert.True(compressedLength < data.Length / 10);
        Assert.Equal(data, unzipped.ToArray());
    }

    [Fact]
    public void Reading_an_empty_parallel_stream_times_out()
    {
        // Nothing is ever written, so the 50 ms ReadTimeout makes ReadByte throw instead of
        // waiting forever.
        using var stream = new ParallelReadWriteStream(16) { ReadTimeout = 50 };

        Assert.Throws<TimeoutException>(() => stream.ReadByte());
    }

    [Fact]
    public void Parallel_stream_hands_written_bytes_to_the_reader_until_writing_completes()
    {
        // The byte cast wraps values at 256; 10000 bytes far exceed the 64 given to the pipe, so
        // writer and reader must take turns.
        var data = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray();
        var read = new MemoryStream();
        using var stream = new TestPipe(64);

        // Complete runs after the last write and is what lets CopyTo on this thread reach the end.
        var writer = Task.Run(() => { stream.Write(data, 0, data.Length); stream.Complete(); });
        stream.CopyTo(read);
        // Waiting also rethrows any exception from the writer task.
        writer.Wait();

        Assert.Equal(data, read.ToArray());
    }

    private sealed class TestPipe : ParallelReadWriteStream
    {
        public TestPipe(int bufferSize) : base(bufferSize) { }

        public void Complete() => IsWriteCompleted = true;
    }

    [Fact]
    public void File_finder_searches_subdirectories_by_mask()
    {
        Write("b.txt", "b");
        Write("a.txt", "a");
        Write("c.log", "c");
        Write(Path.Combine("sub", "d.txt"), "d");
        Write(Path.Combine("sub", "a.txt"), "a2");

        // Four .txt files exist, but sub/a.txt repeats the name a.txt, so three names are expected
        // in name order.
        var finder = new FileFinder { SearchDirectory = folder, FileMask = "*.txt", Options = FileFindOptions.SearchSubdirectories, SortOrder = FileSortOrder.Name };

        Assert.True(finder.Find());
        Assert.Equal(new[] { "a.txt", "b.txt", "d.txt" }, finder.Files.ToArray());
        finder.FileMask = "*.none";
        Assert.False(finder.Find());
    }

    [Fact]
    public void Csv_reader_maps_fields_to_header_names_and_honours_quotes()
    {
        // The header has a space before Amount; the quoted "B;2" keeps its separator, and doubled
        // quotes inside quotes become one.
        var path = Write("orders.csv", "Number; Amount\nA-1;12\n\"B;2\";\"say \"\"hi\"\"\"\n");

        using var reader = new CsvStreamReader(path) { HasHeaderLine = true, BoundaryChar = '"' };
        var first = reader.ReadFields();
        var second = reader.ReadFields();

        Assert.Equal("A-1", first["Number"]);
        Assert.Equal("12", first["Amount"]);
        Assert.Equal("B;2", second["Number"]);
        Assert.Equal("say \"hi\"", second["Amount"]);
        // Past the last line, ReadFields gives null.
        Assert.Null(reader.ReadFields());
    }

    [Fact]
    public void Ini_reader_groups_keys_by_section_ignoring_case_and_comments()
    {
        // orphan=1 stands before any section; [Database] and [database] merge, so the later
        // server=db2 replaces db1, and lines starting with ; or # are skipped.
        var path = Write("app.ini", "orphan=1\n; comment\n[Database]\nServer = db1\n# other comment\nPort=5432\n[database]\nserver=db2\n");

        var sections = new IniFileReader(path).Sections;

        // Single requires exactly one section, so neither the orphan key nor the second spelling
        // of the section may add one.
        var database = Assert.Single(sections).Value;
        Assert.Equal("db2", database["SERVER"]);
        Assert.Equal("5432", database["Port"]);
        Assert.False(database.ContainsKey("orphan"));
    }
}
