/*
 * Writes a log4net event's rendered message with CR shown as ↵ and LF as ↓, keeping each message
 * on one output line.
 */
using System.IO;
using log4net.Core;
using log4net.Util;

namespace NPLogging
{
    public class CustomLog4NetPattern : PatternConverter
    {
        protected override void Convert(TextWriter textWriter, object logState)
        {
            LoggingEvent loggingEvent = (LoggingEvent)logState;
            if (loggingEvent != null)
            {
                string renderedMessage = loggingEvent.RenderedMessage.Replace("\r", "↵").Replace("\n", "↓");
                textWriter.Write(renderedMessage);
            }
        }
    }
}
