/*
 * Wraps a log4net logger so that each entry becomes one tab-separated line. Each line carries the
 * bound type's assembly name, version and full name, a local timestamp with offset, a severity
 * label, the machine and principal names, eight correlation ids, the message, and optionally an
 * exception message and a call-stack listing. NPLogManager hands out NPLog instances bound to a
 * type or a name. Each public log method builds the prefix through _createLogEntryString and
 * forwards it to the matching log4net call. Correlation ids travel in a Dictionary<IdType, string>
 * built by OneGuidDict, MultiGuidsDict or MultiGuidsDictWithStr, and missing or empty ids print as
 * "0". Line breaks in messages and format arguments are replaced with arrow characters so each
 * entry stays on one line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using log4net;
using log4net.Core;

namespace Garvovex.JaldaRex.Common.Utils
{
    /// <summary>
    /// Each call builds a fresh NPLog, while log4net's LogManager returns the same underlying
    /// logger for the same name.
    /// </summary>
    public class NPLogManager
    {
        public static NPLog GetLogger(Type type)
        {
            return new NPLog(type);
        }

        /// <summary>
        /// The argument is a logger name, not a format pattern; the NPLog(string) constructor shows
        /// how it is resolved.
        /// </summary>
        public static NPLog GetLogger(string format)
        {
            return new NPLog(format);
        }

    }

    public class NPLog
    {
        /// <summary>
        /// Receives every rendered entry; all level checks and log calls go through it.
        /// </summary>
        private readonly ILog _log;
        /// <summary>
        /// Feeds only the assembly and type columns of the prefix and may be null.
        /// </summary>
        private readonly Type _type;

        public NPLog()
        {
            _log = null;
        }

        /// <summary>
        /// Binding to a Type gives both a logger named after the type and the metadata for the
        /// first three columns.
        /// </summary>
        public NPLog(Type type)
        {
            _type = type;
            _log = LogManager.GetLogger(type);
        }

        public NPLog(string format)
        {
            // Type.GetType returns null when the name does not resolve to a loadable type, such as
            // a plain category name. The entry then shows "n/a" in the first three columns while
            // still logging under that name.
            _type = Type.GetType(format);
            _log = LogManager.GetLogger(format);
        }

        /// <summary>
        /// These level properties pass straight through to log4net. Most logging methods check one
        /// first, so the prefix, which reads assembly metadata and the clock, is built only when
        /// the level is on.
        /// </summary>
        public bool IsErrorEnabled
        {
            get { return _log.IsErrorEnabled; }
        }

        public bool IsDebugEnabled
        {
            get { return _log.IsDebugEnabled; }
        }

        public bool IsFatalEnabled
        {
            get { return _log.IsFatalEnabled; }
        }

        public bool IsInfoEnabled
        {
            get { return _log.IsInfoEnabled; }
        }

        public bool IsWarnEnabled
        {
            get { return _log.IsWarnEnabled; }
        }

        /// <summary>
        /// Exposes the raw log4net ILogger, which bypasses the prefix and line-break handling
        /// applied here.
        /// </summary>
        public ILogger Logger
        {
            get { return _log.Logger; }
        }

        /// <summary>
        /// The message is embedded in the prefix and passed to log4net as a plain message, so
        /// braces in it are not treated as format placeholders.
        /// </summary>
        public void Info(string message, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsInfoEnabled)
                _log.Info(_createLogEntryString(LogSeverity.Info, guidsDictionary, message, "", ""));
        }

        /// <summary>
        /// Only ex.Message is recorded, not inner exceptions or the exception's own stack trace.
        /// The stack column instead lists the methods on the current call stack at the moment of
        /// logging, separated by "↵↓".
        /// </summary>
        public void Info(string message, Exception ex, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsInfoEnabled)
                _log.Info(_createLogEntryString(LogSeverity.Info, guidsDictionary, message, _printException(ex, false, "↵↓"), _printStack("↵↓")));
        }

        /// <summary>
        /// The format string is embedded in the prefix, and the whole entry then goes through
        /// log4net's composite formatting, so {0} refers to arg0. Because the prefix fields are
        /// part of the format string, a brace in any of them, such as an id value, is parsed as
        /// format syntax. Null arguments become empty strings, and their CR and LF become ↵ and ↓
        /// before substitution.
        /// </summary>
        public void InfoFormat(string format, object arg0, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsInfoEnabled)
                _log.InfoFormat(_createLogEntryString(LogSeverity.Info, guidsDictionary, format, "", ""), _checkForNewLine(arg0 ?? ""));
        }

        public void InfoFormat(string format, object arg0, object arg1, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsInfoEnabled)
                _log.InfoFormat(_createLogEntryString(LogSeverity.Info, guidsDictionary, format, "", ""), _checkForNewLine(arg0 ?? ""), _checkForNewLine(arg1 ?? ""));
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsInfoEnabled)
                _log.InfoFormat(_createLogEntryString(LogSeverity.Info, guidsDictionary, format, "", ""), _checkForNewLine(arg0 ?? ""), _checkForNewLine(arg1 ?? ""), _checkForNewLine(arg2 ?? ""));
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2, object arg3, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsInfoEnabled)
                _log.InfoFormat(_createLogEntryString(LogSeverity.Info, guidsDictionary, format, "", ""), _checkForNewLine(arg0 ?? ""), _checkForNewLine(arg1 ?? ""), _checkForNewLine(arg2 ?? ""), _checkForNewLine(arg3 ?? ""));
        }

        /// <summary>
        /// Unlike the params overloads of the other levels, this one takes the id dictionary as an
        /// explicit argument before args. Callers must pass the dictionary (or null) ahead of the
        /// format values. The args array is rewritten in place by _checkForNewLine.
        /// </summary>
        public void InfoFormat(string format, Dictionary<IdType, string> guidsDictionary = null, params object[] args)
        {
            if (IsInfoEnabled)
                _log.InfoFormat(_createLogEntryString(LogSeverity.Info, guidsDictionary, format, "", ""), _checkForNewLine(args));
        }

        public void Debug(string message, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsDebugEnabled)
                _log.Debug(_createLogEntryString(LogSeverity.Debug, guidsDictionary, message, "", ""));
        }

        public void Debug(string message, Exception ex, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsDebugEnabled)
                _log.Debug(_createLogEntryString(LogSeverity.Debug, guidsDictionary, message, _printException(ex, false, "↵↓"), _printStack("↵↓")));
        }

        public void DebugFormat(string format, object arg0, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsDebugEnabled)
                _log.DebugFormat(_createLogEntryString(LogSeverity.Debug, guidsDictionary, format, "", ""), _checkForNewLine(arg0 ?? ""));
        }

        public void DebugFormat(string format, object arg0, object arg1, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsDebugEnabled)
                _log.DebugFormat(_createLogEntryString(LogSeverity.Debug, guidsDictionary, format, "", ""), _checkForNewLine(arg0 ?? ""), _checkForNewLine(arg1 ?? ""));
        }

        /// <summary>
        /// The id dictionary is found among args and is not removed. It therefore also occupies a
        /// format slot, where it is rendered by its ToString text.
        /// </summary>
        public void DebugFormat(string format, params object[] args)
        {
            if (IsDebugEnabled)
                _log.DebugFormat(_createLogEntryString(LogSeverity.Debug, _checkArgsForGuidsDict(args), format, "", ""), _checkForNewLine(args));
        }

        public void Warn(string message, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsWarnEnabled)
                _log.Warn(_createLogEntryString(LogSeverity.Warn, guidsDictionary, message, "", ""));
        }

        public void Warn(string message, Exception ex, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsWarnEnabled)
                _log.Warn(_createLogEntryString(LogSeverity.Warn, guidsDictionary, message, _printException(ex, false, "↵↓"), _printStack("↵↓")));
        }

        public void WarnFormat(string format, object arg0, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsWarnEnabled)
                _log.WarnFormat(_createLogEntryString(LogSeverity.Warn, guidsDictionary, format, "", ""), _checkForNewLine(arg0 ?? ""));
        }

        public void WarnFormat(string format, object arg0, object arg1, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsWarnEnabled)
                _log.WarnFormat(_createLogEntryString(LogSeverity.Warn, guidsDictionary, format, "", ""), _checkForNewLine(arg0 ?? ""), _checkForNewLine(arg1 ?? ""));
        }

        /// <summary>
        /// log4net's WarnFormat still applies the Warn level filter itself, so the entry is dropped
        /// when Warn is off, but only after the prefix has been built.
        /// </summary>
        public void WarnFormat(string format, params object[] args)
        {
            _log.WarnFormat(_createLogEntryString(LogSeverity.Warn, _checkArgsForGuidsDict(args), format, "", ""), _checkForNewLine(args));
        }

        public void Error(string message, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsErrorEnabled)
                _log.Error(_createLogEntryString(LogSeverity.Error, guidsDictionary, message, "", ""));
        }

        public void Error(string message, Exception ex, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsErrorEnabled)
                _log.Error(_createLogEntryString(LogSeverity.Error, guidsDictionary, message, _printException(ex, false, "↵↓"), _printStack("↵↓")));
        }

        public void ErrorFormat(string format, object arg0, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsErrorEnabled)
                _log.ErrorFormat(_createLogEntryString(LogSeverity.Error, guidsDictionary, format, "", ""), _checkForNewLine(arg0 ?? ""));
        }

        public void ErrorFormat(string format, object arg0, object arg1, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsErrorEnabled)
                _log.ErrorFormat(_createLogEntryString(LogSeverity.Error, guidsDictionary, format, "", ""), _checkForNewLine(arg0 ?? ""), _checkForNewLine(arg1 ?? ""));
        }

        public void ErrorFormat(string format, params object[] args)
        {
            if (IsErrorEnabled)
                _log.ErrorFormat(_createLogEntryString(LogSeverity.Error, _checkArgsForGuidsDict(args), format, "", ""), _checkForNewLine(args));
        }

        public void Fatal(string message, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsFatalEnabled) _log.Fatal(_createLogEntryString(LogSeverity.Fatal, guidsDictionary, message, "", ""));
        }

        public void Fatal(string message, Exception ex, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsFatalEnabled)
                _log.Fatal(_createLogEntryString(LogSeverity.Fatal, guidsDictionary, message, _printException(ex, false, "↵↓"), _printStack("↵↓")));
        }

        public void FatalFormat(string format, object arg0, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsFatalEnabled)
                _log.FatalFormat(_createLogEntryString(LogSeverity.Fatal, guidsDictionary, format, "", ""), _checkForNewLine(arg0 ?? ""));
        }

        public void FatalFormat(string format, object arg0, object arg1, Dictionary<IdType, string> guidsDictionary = null)
        {
            if (IsFatalEnabled)
                _log.FatalFormat(_createLogEntryString(LogSeverity.Fatal, guidsDictionary, format, "", ""), _checkForNewLine(arg0 ?? ""), _checkForNewLine(arg1 ?? ""));
        }

        public void FatalFormat(string format, params object[] args)
        {
            if (IsFatalEnabled)
                _log.FatalFormat(_createLogEntryString(LogSeverity.Fatal, _checkArgsForGuidsDict(args), format, "", ""), _checkForNewLine(args));
        }

        /// <summary>
        /// Returns the last argument whose runtime type is exactly Dictionary&lt;IdType,
        /// string&gt;, or null when args is null or nothing matches. Aggregate replaces the null
        /// seed with each match in turn, so args {"x", d1, 5, d2} yields d2. Subclasses and other
        /// IDictionary types are not picked up.
        /// </summary>
        private static Dictionary<IdType, string> _checkArgsForGuidsDict(IEnumerable<object> args)
        {
            Dictionary<IdType, string> dict = null;
            return args == null ? null : args
                .Where(
                    arg =>
                        arg != null && arg.GetType() == typeof(Dictionary<IdType, string>))
                .Aggregate(dict, (current, keyValuePair) => (Dictionary<IdType, string>)keyValuePair);
        }

        /// <summary>
        /// Null becomes an empty string; otherwise CR becomes ↵ and LF becomes ↓, so "a\r\nb" turns
        /// into "a↵↓b".
        /// </summary>
        private static string _checkForNewLine(object arg)
        {
            return arg == null ? "" : arg.ToString().Replace("\r", "↵").Replace("\n", "↓");
        }

        /// <summary>
        /// Applies the same substitution element by element, in place, and returns the same array
        /// instance, so the caller's params array is modified. Null elements become "", and every
        /// non-null element, strings or not, is replaced by its ToString text. A null array is
        /// returned unchanged.
        /// </summary>
        private static object[] _checkForNewLine(object[] args)
        {
            if (args != null)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] != null)
                    {
                        args[i] = args[i].ToString().Replace("\r", "↵").Replace("\n", "↓");
                    }
                    else
                    {
                        args[i] = "";
                    }
                }
            }
            return args;
        }

        /// <summary>
        /// With printInnerExceptions false, it returns the top message, or "n/a" for a null
        /// exception; every caller here passes false. With true, it walks the InnerException chain,
        /// appending newLine after each message and once more at the end. Outer "A" with inner "B"
        /// and newLine "↵↓" gives "A↵↓B↵↓↵↓".
        /// </summary>
        private static string _printException(Exception ex, bool printInnerExceptions, string newLine = "\r\n")
        {
            if (!printInnerExceptions) return ex != null ? ex.Message : "n/a";
            string fullExceptionString = "";
            while (ex != null)
            {
                fullExceptionString += ex.Message + newLine;
                ex = ex.InnerException;
            }
            fullExceptionString += newLine;
            return fullExceptionString;
        }

        private static string _printStack(string newLine = "\r\n")
        {
            // The capture starts inside this helper, so its own frame and the public logging
            // method that called it lead the list before the application frames.
            var stackTrace = new StackTrace();
            var stackFrames = stackTrace.GetFrames();

            var stackTraceString = new StringBuilder();
            // Frames are listed by method name only, each indented by six spaces, between two
            // lines of thirteen '='. With "↵↓" as newLine, the whole block contains no raw line
            // breaks.
            stackTraceString.Append(newLine + "=============" + newLine);

            if (stackFrames != null)
                foreach (StackFrame stackFrame in stackFrames)
                {
                    stackTraceString.Append("      " + stackFrame.GetMethod().Name + newLine);
                }
            stackTraceString.Append(newLine + "=============" + newLine);

            return stackTraceString.ToString();
        }

        /// <summary>
        /// Columns are separated by tabs in a fixed order: assembly name, version, type full name,
        /// timestamp, severity and machine. Then come the principal name and the ids in the order
        /// User, WebEngineRequest, Connection, Task, Execution, Report, Request, Transformation,
        /// which differs from the IdType declaration order. The line ends with the message,
        /// exception text and stack.
        /// </summary>
        private string _createLogEntryString(LogSeverity severity, Dictionary<IdType, string> idsDictionary, string message, string exceptionMessage, string stackTrace)
        {
            var logString = new StringBuilder("");
            // When _type is null, each of the three metadata columns reads "n/a".
            logString.Append(_type != null ? _type.Assembly.GetName().Name + "\t" : "n/a\t");
            logString.Append(_type != null ? _type.Assembly.GetName().Version + "\t" : "n/a\t");
            logString.Append(_type != null ? _type.FullName + "\t" : "n/a\t");

            //day in YYYYmmddTHHMMSS.fff Z format, Z - time zone
            logString.Append(DateTime.Now.ToString("yyyyMMddTHHmmss.fffzzz") + "\t");

            // Each LogSeverity member maps to its label. A value outside the enum, such as a cast
            // integer, throws, so a new member needs its own case here.
            switch (severity)
            {
                case LogSeverity.Info:
                    logString.Append("INFO");
                    break;
                case LogSeverity.Debug:
                    logString.Append("DEBUG");
                    break;
                case LogSeverity.Warn:
                    logString.Append("WARN");
                    break;
                case LogSeverity.Error:
                    logString.Append("ERROR");
                    break;
                case LogSeverity.Fatal:
                    logString.Append("FATAL");
                    break;
                default:
                    throw new ArgumentOutOfRangeException("severity");
            }
            logString.Append("\t");

            logString.Append(Environment.MachineName + "\t");
            // The principal name is written as reported, without line-break replacement.
            logString.Append(Thread.CurrentPrincipal.Identity.Name + "\t");

            // Each id column prints the dictionary value when the dictionary exists, has the key
            // and the value is non-empty; in every other case it prints "0". A dictionary from
            // OneGuidDict(IdType.Task, "t1") yields 0, 0, 0, t1, 0, 0, 0, 0 across the eight
            // columns. The values are not line-break sanitized.
            logString.Append((idsDictionary != null ? (idsDictionary.ContainsKey(IdType.User) ? !idsDictionary[IdType.User].Equals("") ? idsDictionary[IdType.User] : "0" : "0") : "0") + "\t");
            logString.Append((idsDictionary != null ? (idsDictionary.ContainsKey(IdType.WebEngineRequest) ? !idsDictionary[IdType.WebEngineRequest].Equals("") ? idsDictionary[IdType.WebEngineRequest] : "0" : "0") : "0") + "\t");
            logString.Append((idsDictionary != null ? (idsDictionary.ContainsKey(IdType.Connection) ? !idsDictionary[IdType.Connection].Equals("") ? idsDictionary[IdType.Connection] : "0" : "0") : "0") + "\t");
            logString.Append((idsDictionary != null ? (idsDictionary.ContainsKey(IdType.Task) ? !idsDictionary[IdType.Task].Equals("") ? idsDictionary[IdType.Task] : "0" : "0") : "0") + "\t");
            logString.Append((idsDictionary != null ? (idsDictionary.ContainsKey(IdType.Execution) ? !idsDictionary[IdType.Execution].Equals("") ? idsDictionary[IdType.Execution] : "0" : "0") : "0") + "\t");
            logString.Append((idsDictionary != null ? (idsDictionary.ContainsKey(IdType.Report) ? !idsDictionary[IdType.Report].Equals("") ? idsDictionary[IdType.Report] : "0" : "0") : "0") + "\t");
            logString.Append((idsDictionary != null ? (idsDictionary.ContainsKey(IdType.Request) ? !idsDictionary[IdType.Request].Equals("") ? idsDictionary[IdType.Request] : "0" : "0") : "0") + "\t");
            logString.Append((idsDictionary != null ? (idsDictionary.ContainsKey(IdType.Transformation) ? !idsDictionary[IdType.Transformation].Equals("") ? idsDictionary[IdType.Transformation] : "0" : "0") : "0") + "\t");

            // Here both CR and LF become ↓, unlike the argument helpers, which map CR to ↵, so
            // "a\r\nb" becomes "a↓↓b". A null message leaves out this column and the two that
            // follow.
            logString.Append(message != null ? message.Replace("\n", "↓").Replace("\r", "↓") + "\t" : "");

            // The exception and stack texts are built with "↵↓" separators, but an exception
            // message can still carry raw breaks, and those are replaced here. The stack column
            // has no trailing tab, so it ends the line.
            logString.Append(message != null ? exceptionMessage.Replace("\n", "↓").Replace("\r", "↓") + "\t" : "");

            logString.Append(message != null ? stackTrace.Replace("\n", "↓").Replace("\r", "↓") : "");
            return logString.ToString();
        }

        /// <summary>
        /// Guid.ToString gives the default hyphenated 32-digit form.
        /// </summary>
        public static Dictionary<IdType, string> OneGuidDict(IdType idType, Guid guid)
        {
            return OneGuidDict(idType, guid.ToString());
        }
        /// <summary>
        /// Builds a full eight-key dictionary with only the chosen id set and the other seven "0".
        /// It does this by placing guidString at that id's parameter position in
        /// MultiGuidsDictWithStr. For (IdType.Report, "r1"), it passes three nulls then "r1". An
        /// undefined IdType value throws.
        /// </summary>
        public static Dictionary<IdType, string> OneGuidDict(IdType idType, string guidString)
        {
            switch (idType)
            {
                case IdType.Connection:
                    return MultiGuidsDictWithStr(guidString);
                case IdType.Task:
                    return MultiGuidsDictWithStr(null, guidString);
                case IdType.Execution:
                    return MultiGuidsDictWithStr(null, null, guidString);
                case IdType.Report:
                    return MultiGuidsDictWithStr(null, null, null, guidString);
                case IdType.Request:
                    return MultiGuidsDictWithStr(null, null, null, null, guidString);
                case IdType.Transformation:
                    return MultiGuidsDictWithStr(null, null, null, null, null, guidString);
                case IdType.User:
                    return MultiGuidsDictWithStr(null, null, null, null, null, null, guidString);
                case IdType.WebEngineRequest:
                    return MultiGuidsDictWithStr(null, null, null, null, null, null, null, guidString);
                default:
                    throw new ArgumentOutOfRangeException("idType");
            }
        }

        /// <summary>
        /// Absent Guids are passed as "" rather than null, so they are stored as "" instead of "0".
        /// _createLogEntryString prints both as "0".
        /// </summary>
        public static Dictionary<IdType, string> MultiGuidsDict(Guid? connectionGuid = null, Guid? taskGuid = null, Guid? executionGuid = null, Guid? reportGuid = null, Guid? requestGuid = null, Guid? transformationGuid = null, Guid? userGuid = null, Guid? webEngineRequestGuid = null)
        {
            return MultiGuidsDictWithStr(
                connectionGuid.HasValue ? connectionGuid.ToString() : "",
                taskGuid.HasValue ? taskGuid.ToString() : "",
                executionGuid.HasValue ? executionGuid.ToString() : "",
                reportGuid.HasValue ? reportGuid.ToString() : "",
                requestGuid.HasValue ? requestGuid.ToString() : "",
                transformationGuid.HasValue ? transformationGuid.ToString() : "",
                userGuid.HasValue ? userGuid.ToString() : "",
                webEngineRequestGuid.HasValue ? webEngineRequestGuid.ToString() : ""
                );
        }

        /// <summary>
        /// Returns a new dictionary with all eight keys; null arguments are stored as "0".
        /// </summary>
        public static Dictionary<IdType, string> MultiGuidsDictWithStr(string connectionGuid = null, string taskGuid = null, string executionGuid = null, string reportGuid = null, string requestGuid = null, string transformationGuid = null, string userGuid = null, string webEngineRequestGuid = null)
        {
            Dictionary<IdType, string> guidsDict = new Dictionary<IdType, string>
            {
                {IdType.Connection, connectionGuid ?? "0"},
                {IdType.Task, taskGuid ?? "0"},
                {IdType.Execution, executionGuid ?? "0"},
                {IdType.Report, reportGuid ?? "0"},
                {IdType.Request, requestGuid ?? "0"},
                {IdType.Transformation, transformationGuid ?? "0"},
                {IdType.User, userGuid ?? "0"},
                {IdType.WebEngineRequest, webEngineRequestGuid ?? "0"}
            };
            return guidsDict;
        }
    }

    /// <summary>
    /// The declaration order here is not the column order used in the log line.
    /// </summary>
    public enum IdType
    {
        Connection,
        Task,
        Execution,
        Report,
        Request,
        Transformation,
        User,
        WebEngineRequest
    }
    public enum LogSeverity
    {
        Info,
        Debug,
        Warn,
        Error,
        Fatal
    }
}
