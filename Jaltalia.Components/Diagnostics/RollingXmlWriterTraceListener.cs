/*
 * Writes XML trace output to numbered files derived from a base filename. The listener rolls to
 * the next number when the current file exceeds a size limit and deletes the oldest numbered files
 * beyond a count limit. The constructor finds the highest existing number and opens the next file.
 * Every trace and write override first calls CheckStartNewTraceFile, which checks the file size at
 * most once per 60 seconds. Both limits come from configuration attributes that are read on first
 * use of either property.
 */
namespace Jaltalia.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Permissions;
    using System.Text.RegularExpressions;

    [HostProtection(SecurityAction.LinkDemand, Synchronization = true)]
    public sealed class RollingXmlWriterTraceListener : XmlWriterTraceListener
    {
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(RollingXmlWriterTraceListener));
        private const string LogFileNumberCaptureName = "LogFileNumber";
        /// <summary>
        /// Milliseconds between size checks, measured with Environment.TickCount.
        /// </summary>
        private const int CheckFileSizeInterval = 60000;
        /// <summary>
        /// Captures the digits between "_" and the next dot, e.g. "trace_0007.svclog" gives 7. An
        /// empty capture fails to parse and is ignored.
        /// </summary>
        private static readonly Regex logFileSuffixExpression = new Regex("_(?<" + LogFileNumberCaptureName + @">\d*)\.", RegexOptions.Compiled);

        private bool attributesLoaded;
        /// <summary>
        /// Environment variables are already expanded here. Every numbered file name and search
        /// pattern is built from this value.
        /// </summary>
        private readonly string basicTraceFilename = string.Empty;
        /// <summary>
        /// Holds the highest number found at startup and is incremented before each new file is
        /// opened.
        /// </summary>
        private int currentFileSuffixNumber;

        /// <summary>
        /// Starts at 0, so the first size check happens once TickCount is more than 60000 away from
        /// 0.
        /// </summary>
        private long lastTraceFileSizeCheck;
        /// <summary>
        /// Default limit in bytes: 10 × 1024 × 1024.
        /// </summary>
        private long maxTraceFileSize = 10485760;
        private int maxTraceFileCount = 10;

        public RollingXmlWriterTraceListener(string filename)
            : this(filename, "unknown")
        {
        }

        /// <summary>
        /// The StringWriter only satisfies the base constructor. StartNewTraceFile closes it and
        /// installs the file writer. The filename must be set before numbering and opening, which
        /// is why the steps run in this order.
        /// </summary>
        public RollingXmlWriterTraceListener(string filename, string name)
            : base(new StringWriter(System.Globalization.CultureInfo.InvariantCulture), name)
        {
            this.basicTraceFilename = Environment.ExpandEnvironmentVariables(filename);
            this.currentFileSuffixNumber = this.GetTraceFileNumber();

            this.StartNewTraceFile();
        }

        /// <summary>
        /// Example: base "C:\logs\trace.svclog" with number 3 gives "C:\logs\trace_0003.svclog".
        /// Numbers above 9999 just get more digits.
        /// </summary>
        public string CurrentTraceFilename => Path.Combine(Path.GetDirectoryName(this.basicTraceFilename),
                                                           Path.GetFileNameWithoutExtension(this.basicTraceFilename) + "_" +
                                                           this.currentFileSuffixNumber.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(4, '0') +
                                                           Path.GetExtension(this.basicTraceFilename));

        public long MaxTraceFileSize
        {
            get
            {
                // Attributes are loaded on first access instead of in the constructor. The setter
                // also loads first, so a later load cannot overwrite a value assigned in code.
                if (!this.attributesLoaded) this.LoadAttributes();

                return this.maxTraceFileSize;
            }
            set
            {
                if (!this.attributesLoaded) this.LoadAttributes();

                this.maxTraceFileSize = value;
            }
        }

        public int MaxTraceFileCount
        {
            get
            {
                if (!this.attributesLoaded) this.LoadAttributes();

                return this.maxTraceFileCount;
            }
            set
            {
                if (!this.attributesLoaded) this.LoadAttributes();

                this.maxTraceFileCount = value;
            }
        }

        private bool IsRollingConditionReached
        {
            get
            {
                // StartNewTraceFile always installs a StreamWriter over a FileStream, which these
                // casts rely on. The length is taken from the file on disk.
                FileInfo traceFile = new FileInfo(((FileStream)((StreamWriter)this.Writer).BaseStream).Name);
                return traceFile.Length > this.MaxTraceFileSize;

            }
        }

        /// <summary>
        /// Each output override below runs the rolling check before delegating to the base
        /// listener.
        /// </summary>
        public override void Fail(string message) { this.CheckStartNewTraceFile(); base.Fail(message); }

        public override void Fail(string message, string detailMessage) { this.CheckStartNewTraceFile(); base.Fail(message, detailMessage); }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data) { this.CheckStartNewTraceFile(); base.TraceData(eventCache, source, eventType, id, data); }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data) { this.CheckStartNewTraceFile(); base.TraceData(eventCache, source, eventType, id, data); }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id) { this.CheckStartNewTraceFile(); base.TraceEvent(eventCache, source, eventType, id); }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message) { this.CheckStartNewTraceFile(); base.TraceEvent(eventCache, source, eventType, id, message); }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args) { this.CheckStartNewTraceFile(); base.TraceEvent(eventCache, source, eventType, id, format, args); }

        public override void TraceTransfer(TraceEventCache eventCache, string source, int id, string message, Guid relatedActivityId) { this.CheckStartNewTraceFile(); base.TraceTransfer(eventCache, source, id, message, relatedActivityId); }

        public override void Write(object o) { this.CheckStartNewTraceFile(); base.Write(o); }

        public override void Write(object o, string category) { this.CheckStartNewTraceFile(); base.Write(o, category); }

        public override void Write(string message) { this.CheckStartNewTraceFile(); base.Write(message); }

        public override void Write(string message, string category) { this.CheckStartNewTraceFile(); base.Write(message, category); }

        public override void WriteLine(object o) { this.CheckStartNewTraceFile(); base.WriteLine(o); }

        public override void WriteLine(object o, string category) { this.CheckStartNewTraceFile(); base.WriteLine(o, category); }

        public override void WriteLine(string message) { this.CheckStartNewTraceFile(); base.WriteLine(message); }

        public override void WriteLine(string message, string category) { this.CheckStartNewTraceFile(); base.WriteLine(message, category); }

        /// <summary>
        /// Declaring these names allows them as attributes on the listener in configuration.
        /// </summary>
        protected override string[] GetSupportedAttributes() => new[] { "MaxTraceFileSize", "MaxTraceFileCount" };

        private void CheckStartNewTraceFile()
        {
            // The difference is taken as long and made absolute, so a TickCount wraparound still
            // triggers a check. Example: last check 0 and tick 70000 gives 70000 > 60000, so the
            // size is checked.
            var tickCount = Environment.TickCount;
            if (Math.Abs(this.lastTraceFileSizeCheck - tickCount) > CheckFileSizeInterval)
            {
                this.lastTraceFileSizeCheck = tickCount;

                if (this.IsRollingConditionReached) this.StartNewTraceFile();
            }
        }

        private void StartNewTraceFile()
        {
            // The first call closes the StringWriter from the constructor.
            if (this.Writer != null) this.Writer.Close();

            // Old files are pruned before the new one is created, so up to MaxTraceFileCount older
            // files can remain beside it.
            this.DeleteOldTraceFiles();

            ++this.currentFileSuffixNumber;
            // FileMode.Create overwrites a file that already has this number.
            this.Writer = new StreamWriter(new FileStream(this.CurrentTraceFilename, FileMode.Create));
        }

        internal void DeleteOldTraceFiles()
        {
            // A listener without any attributes never deletes files.
            if (this.Attributes.Count == 0) return;

            // Matches "<base>_*<ext>" in the base folder, oldest creation time first.
            IList<FileInfo> traceFiles = new DirectoryInfo(Path.GetDirectoryName(Path.GetFullPath(this.basicTraceFilename)))
                                            .EnumerateFiles(Path.GetFileNameWithoutExtension(this.basicTraceFilename) + "_*" + Path.GetExtension(this.basicTraceFilename))
                                            .OrderBy(file => file.CreationTime)
                                            .ToList();

            if (traceFiles.Count <= this.MaxTraceFileCount) return;

            // Deletes the surplus from the oldest end, e.g. 12 files with a limit of 10 removes
            // the first two. A failed delete is logged and the loop continues.
            for (var i = 0; i < traceFiles.Count - this.MaxTraceFileCount; i++)
                try
                {
                    traceFiles[i].Delete();
                }
                catch (Exception exception)
                {
                    logger.Error(exception);
                }
        }

        /// <summary>
        /// Returns the highest suffix among files in the folder that start with the base name, or
        /// -1 when there are none. In that case the first file opened is number 0.
        /// </summary>
        private int GetTraceFileNumber()
        {
            var folderPath = Path.GetDirectoryName(Path.GetFullPath(this.basicTraceFilename));
            var filenameWithoutExtension = Path.GetFileNameWithoutExtension(this.basicTraceFilename);
            var filesWithMatchingNames = Directory.GetFiles(folderPath, filenameWithoutExtension + "*");

            var highestIndex = -1;
            foreach (var file in filesWithMatchingNames)
            {
                Match match = logFileSuffixExpression.Match(file);
                if (match != null && match.Groups.Count >= 1 &&
                    int.TryParse(match.Groups[LogFileNumberCaptureName].Value, out var parsedTraceFileNumber) &&
                    parsedTraceFileNumber >= highestIndex)
                    highestIndex = parsedTraceFileNumber;
            }
            return highestIndex;
        }

        /// <summary>
        /// A missing or empty attribute keeps the default. A non-numeric value throws
        /// ConfigurationErrorsException. The loaded flag is set only after both limits parse, so a
        /// failed load is attempted again on the next access.
        /// </summary>
        private void LoadAttributes()
        {
            var value = this.Attributes["MaxTraceFileSize"];
            if (!value.IsNullOrEmpty() && !long.TryParse(value, out this.maxTraceFileSize))
                throw new System.Configuration.ConfigurationErrorsException(JaltaliaErrors.InvalidMaxTraceFileSize.FormatWith(this.Name, value));

            value = this.Attributes["MaxTraceFileCount"];
            if (!value.IsNullOrEmpty() && !int.TryParse(value, out this.maxTraceFileCount))
                throw new System.Configuration.ConfigurationErrorsException(JaltaliaErrors.InvalidMaxTraceFileCount.FormatWith(this.Name, value));

            this.attributesLoaded = true;
        }

    }
}
