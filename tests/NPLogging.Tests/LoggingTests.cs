/*
 * Checks that loggers from NPLogManager turn each event into one tab-separated line whose
 * fixed-position columns carry the calling assembly, logger type, level, machine name, context ids
 * and message, with line breaks swapped for marker characters. The constructor resets the log4net
 * repository that belongs to NPLogManager's assembly and hangs a MemoryAppender on its root, so
 * each test reads rendered events straight from memory. Dispose resets the repository again so no
 * test sees another's appenders or events. Further tests cover the id dictionaries, the custom
 * pattern layout and the rolling file appender's header handling.
 */
using System;
using System.IO;
using System.Linq;
using Garvovex.JaldaRex.Common.Utils;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Xunit;

namespace NPLogging.Tests
{
    public class LoggingTests : IDisposable
    {
        private readonly MemoryAppender _memory = new MemoryAppender();
        /// <summary>
        /// The repository is taken from NPLogManager's assembly, so events logged by its loggers
        /// reach the root appender added below.
        /// </summary>
        private readonly Hierarchy _hierarchy = (Hierarchy)LogManager.GetRepository(typeof(NPLogManager).Assembly);

        public LoggingTests()
        {
            // Drops appenders and levels left by earlier configuration, so _memory is the only
            // sink and GetEvents().Single() sees just this test's event.
            _hierarchy.ResetConfiguration();
            // Like other log4net option objects, the appender is activated before it is attached
            // and used.
            _memory.ActivateOptions();
            _hierarchy.Root.AddAppender(_memory);
            // Info is the threshold that makes the Debug calls in the second test produce no
            // events.
            _hierarchy.Root.Level = Level.Info;
            _hierarchy.Configured = true;
        }

        public void Dispose()
        {
            _hierarchy.ResetConfiguration();
        }

        /// <summary>
        /// Splits the rendered line on tabs; the messages logged here contain none, so index n is
        /// always the n-th column.
        /// </summary>
        private string[] Columns(LoggingEvent e) => e.RenderedMessage.Split('\t');

        [Fact]
        public void LoggerWritesOneTabSeparatedLineWithContextColumns()
        {
            var taskId = Guid.NewGuid();
            var log = NPLogManager.GetLogger(typeof(LoggingTests));
            // Both characters of "\r\n" come out as a marker in column 15, which is what keeps the
            // whole event on one line.
            log.Info("first\r\nsecond", new NPLoggingContext { TaskId = taskId });

            var columns = Columns(_memory.GetEvents().Single());
            Assert.Equal(typeof(LoggingTests).Assembly.GetName().Name, columns[0]);
            Assert.Equal(typeof(LoggingTests).FullName, columns[2]);
            Assert.Equal("INFO", columns[4]);
            Assert.Equal(Environment.MachineName, columns[5]);
            Assert.Equal(taskId.ToString(), columns[10]);
            // The context sets only the task id, so the connection column falls back to "0".
            Assert.Equal("0", columns[9]);
            Assert.Equal("first↓↓second", columns[15]);
            Assert.DoesNotContain('\n', _memory.GetEvents().Single().RenderedMessage);
        }

        [Fact]
        public void LevelsFormatsExceptionsAndIdsInArguments()
        {
            // A logger named by a string with no type behind it shows "n/a" in the assembly
            // column.
            var log = NPLogManager.GetLogger("no.such.Type");
            log.Debug("hidden");
            log.DebugFormat("hidden {0}", 1);
            Assert.Empty(_memory.GetEvents());
            Assert.False(log.IsDebugEnabled);

            var requestId = Guid.NewGuid();
            // Only {0} and {1} are used in the text; the trailing id dictionary is not formatted
            // in but fills column 13 with the request id.
            log.ErrorFormat("{0} of {1}", "line\none", 2, NPLog.OneGuidDict(IdType.Request, requestId));
            var columns = Columns(_memory.GetEvents().Single());
            Assert.Equal("n/a", columns[0]);
            Assert.Equal("ERROR", columns[4]);
            Assert.Equal(requestId.ToString(), columns[13]);
            Assert.Equal("line↓one of 2", columns[15]);

            _memory.Clear();
            // The outer exception's message goes to column 16, and column 17 holds text marked
            // with a row of equals signs that leaves out the inner exception's message.
            log.Warn("failed", new InvalidOperationException("outer", new Exception("inner")));
            columns = Columns(_memory.GetEvents().Single());
            Assert.Equal("WARN", columns[4]);
            Assert.Equal("outer", columns[16]);
            Assert.Contains("=============", columns[17]);
            Assert.DoesNotContain("inner", columns[17]);
        }

        [Fact]
        public void IdDictionariesHoldEveryIdAndRejectUnknownKinds()
        {
            // A single id still yields a dictionary of all eight kinds; kinds not given read "0",
            // while MultiGuidsDict leaves them as empty strings.
            var dict = NPLog.OneGuidDict(IdType.User, "u1");
            Assert.Equal(8, dict.Count);
            Assert.Equal("u1", dict[IdType.User]);
            Assert.Equal("0", dict[IdType.Connection]);
            Assert.Equal("", NPLog.MultiGuidsDict(taskGuid: Guid.Empty)[IdType.Connection]);
            // An IdType value outside the defined kinds is rejected rather than stored.
            Assert.Throws<ArgumentOutOfRangeException>(() => NPLog.OneGuidDict((IdType)42, "x"));
            // Converting a null context to a dictionary gives null instead of throwing.
            Assert.Null((System.Collections.Generic.Dictionary<IdType, string>)(NPLoggingContext)null);
        }

        [Fact]
        public void PatternLayoutKeepsAMultiLineMessageOnOneLine()
        {
            var layout = new CustomLog4NetPatternLayout { ConversionPattern = "[%message]%newline" };
            layout.ActivateOptions();
            var writer = new StringWriter();
            layout.Format(writer, new LoggingEvent(typeof(LoggingTests), _hierarchy, "test", Level.Info, "a\r\nb", null));
            // In this layout "\r" becomes ↵ and "\n" becomes ↓, so "a\r\nb" renders as "a↵↓b"
            // before the pattern's own newline.
            Assert.Equal("[a↵↓b]" + Environment.NewLine, writer.ToString());
        }

        [Fact]
        public void RollingAppenderWritesTheHeaderOnlyIntoANewFile()
        {
            // A fresh temp name per run means the first appender always starts on a new, empty
            // file.
            var file = Path.Combine(Path.GetTempPath(), "nplogging-" + Guid.NewGuid() + ".log");
            try
            {
                // Two separate appenders append to the same file; the header must be written by
                // the first run only, because the second finds the file already there.
                for (var run = 0; run < 2; run++)
                {
                    var layout = new PatternLayout("%message%newline") { Header = "HEADER" + Environment.NewLine };
                    layout.ActivateOptions();
                    var appender = new RollingFileAppenderExtended { File = file, AppendToFile = true, Layout = layout };
                    appender.ActivateOptions();
                    appender.DoAppend(new LoggingEvent(typeof(LoggingTests), _hierarchy, "test", Level.Info, "run " + run, null));
                    appender.Close();
                }
                Assert.Equal(new[] { "HEADER", "run 0", "run 1" }, File.ReadAllLines(file));
            }
            finally
            {
                // Runs even when an assertion fails, so no temp log file is left behind.
                File.Delete(file);
            }
        }
    }
}
