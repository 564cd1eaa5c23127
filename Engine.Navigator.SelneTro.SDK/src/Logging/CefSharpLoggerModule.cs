/*
 * Bridges the log4net ILog interface expected by the CefSharp rendering code onto the
 * application's NPLog loggers. The nested Factory is registered as a single-instance
 * ICefSharpLoggerFactory by CreateILoggerFactory. For each GetLog call it wraps
 * NPLogManager.GetLogger(type) in a QSLogWrapper. The wrapper forwards each level method to the
 * matching NPLog method, and overloads taking an IFormatProvider format the text themselves before
 * forwarding. The Is*Enabled flags and Logger are read straight from the wrapped NPLog.
 */
using System;
using Autofac.Builder;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing.Rendering.CefSharp;
using Garvovex.Printing.Rendering.CefSharp.Communication;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using log4net.Util;
using Autofac;
using IdType = Garvovex.JaldaRex.Common.Utils.IdType;

namespace Engine.Navigator.SelneTro.SDK.Logging
{
    class CefSharpLoggerModule : ICefSharpLoggerModule
    {
        class Factory : ICefSharpLoggerFactory
        {
            /// <summary>
            /// A new wrapper is built on every call; nothing is cached here.
            /// </summary>
            public ILog GetLog(Type type)
            {
                var logWrapper = new QSLogWrapper(NPLogManager.GetLogger(type));

                return logWrapper;
            }
        }

        /// <summary>
        /// Implements ILoggerWrapper as well as ILog, so log4net code can reach the underlying
        /// ILogger through Logger.
        /// </summary>
        internal class QSLogWrapper : ILog, ILoggerWrapper
        {
          
            /// <summary>
            /// The target of every forwarded call; the wrapper keeps no state of its own.
            /// </summary>
            private readonly NPLog _qsLog;

            public QSLogWrapper(NPLog qsLog)
            {
                _qsLog = qsLog;
            }

            public ILogger Logger => _qsLog.Logger;


            #region ILog interface
            public void Debug(object message)
            {
                // `as string` yields null for any non-string message, such as an exception or a
                // number, so such objects are not converted with ToString before reaching NPLog.
                _qsLog.Debug(message as string, null);
            }

            public void Debug(object message, Exception exception)
            {
                // The same string conversion applies; the exception object is passed through
                // unchanged.
                _qsLog.Debug(message as string, exception, null);
            }

            public void DebugFormat(string format, params object[] args)
            {
                _qsLog.DebugFormat(format, args);
            }

            public void DebugFormat(string format, object arg0)
            {
                _qsLog.DebugFormat(format, arg0);
            }

            public void DebugFormat(string format, object arg0, object arg1)
            {
                _qsLog.DebugFormat(format, arg0, arg1);
            }

            public void DebugFormat(string format, object arg0, object arg1, object arg2)
            {
                // The three arguments are packed into an array so that the params overload of
                // NPLog is called.
                _qsLog.DebugFormat(format, new[] { arg0, arg1, arg2 });
            }

            public void DebugFormat(IFormatProvider provider, string format, params object[] args)
            {
                // The provider is applied here, and only the finished text is handed to NPLog.
                var msg = string.Format(provider, format, args);
                _qsLog.Debug(msg, null);
            }

            public void Info(object message)
            {
                _qsLog.Info(message as string, null);
            }

            public void Info(object message, Exception exception)
            {
                _qsLog.Info(message as string, exception, null);
            }

            public void InfoFormat(string format, params object[] args)
            {
                _qsLog.InfoFormat(format, args);
            }

            public void InfoFormat(string format, object arg0)
            {
                _qsLog.InfoFormat(format, arg0);
            }

            public void InfoFormat(string format, object arg0, object arg1)
            {
                _qsLog.InfoFormat(format, arg0, arg1);
            }

            public void InfoFormat(string format, object arg0, object arg1, object arg2)
            {
                // Unlike the other levels' three-argument overloads, this one formats locally with
                // the current culture and logs the finished text.
                var msg = string.Format(format, arg0, arg1, arg2);
                _qsLog.Info(msg, null);
            }

            public void InfoFormat(IFormatProvider provider, string format, params object[] args)
            {
                var msg = string.Format(provider, format, args);
                _qsLog.Info(msg, null);
            }

            public void Warn(object message)
            {
                // Non-string messages become null here as well.
                _qsLog.Warn(message as string, null);
            }

            public void Warn(object message, Exception exception)
            {
                _qsLog.Warn(message as string, exception, null);
            }

            public void WarnFormat(string format, params object[] args)
            {
               _qsLog.WarnFormat(format, args);
            }

            public void WarnFormat(string format, object arg0)
            {
                _qsLog.WarnFormat(format, arg0);
            }

            public void WarnFormat(string format, object arg0, object arg1)
            {
                _qsLog.WarnFormat(format, arg0, arg1);
            }

            public void WarnFormat(string format, object arg0, object arg1, object arg2)
            {
                // The arguments are packed into an array, as in the matching Debug overload.
                _qsLog.WarnFormat(format, new[] { arg0, arg1, arg2 });
            }

            public void WarnFormat(IFormatProvider provider, string format, params object[] args)
            {
                var msg = string.Format(provider, format, args);
                _qsLog.Warn(msg, null);
            }

            public void Error(object message)
            {
                // Non-string messages become null here as well.
                _qsLog.Error(message as string, null);
            }

            public void Error(object message, Exception exception)
            {
                _qsLog.Error(message as string, exception, null);
            }

            public void ErrorFormat(string format, params object[] args)
            {
                _qsLog.ErrorFormat(format, args);
            }

            public void ErrorFormat(string format, object arg0)
            {
                _qsLog.ErrorFormat(format, arg0);
            }

            public void ErrorFormat(string format, object arg0, object arg1)
            {
                _qsLog.ErrorFormat(format, arg0, arg1);
            }

            public void ErrorFormat(string format, object arg0, object arg1, object arg2)
            {
                // The arguments are packed into an array, as in the matching Debug overload.
                _qsLog.ErrorFormat(format, new[] { arg0, arg1, arg2 });

            }

            public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
            {
                var msg = string.Format(provider, format, args);
                _qsLog.Error(msg, null);
            }

            public void Fatal(object message)
            {
                // Non-string messages become null here as well.
                _qsLog.Fatal(message as string, null);
            }

            public void Fatal(object message, Exception exception)
            {
                _qsLog.Fatal(message as string, exception, null);
            }

            public void FatalFormat(string format, params object[] args)
            {
                _qsLog.FatalFormat(format, args);
            }

            public void FatalFormat(string format, object arg0)
            {
                _qsLog.FatalFormat(format, arg0);
            }

            public void FatalFormat(string format, object arg0, object arg1)
            {
                _qsLog.FatalFormat(format, arg0, arg1);
            }

            public void FatalFormat(string format, object arg0, object arg1, object arg2)
            {
                _qsLog.FatalFormat(format, new[] { arg0, arg1, arg2 });
            }

            public void FatalFormat(IFormatProvider provider, string format, params object[] args)
            {
                var msg = string.Format(provider, format, args);
                _qsLog.Fatal(msg, null);
            }

            /// <summary>
            /// The flags are read from the wrapped log on every access, so changes to its levels
            /// show through immediately.
            /// </summary>
            public bool IsDebugEnabled => _qsLog.IsDebugEnabled;

            public bool IsInfoEnabled => _qsLog.IsInfoEnabled;

            public bool IsWarnEnabled => _qsLog.IsWarnEnabled;

            public bool IsErrorEnabled => _qsLog.IsErrorEnabled;

            public bool IsFatalEnabled => _qsLog.IsFatalEnabled;

            #endregion ILog interface
        }

        /// <summary>
        /// Returns the registration builder so the caller can configure the registration further;
        /// SingleInstance makes the container share one Factory.
        /// </summary>
        public IRegistrationBuilder<ICefSharpLoggerFactory, ConcreteReflectionActivatorData, SingleRegistrationStyle> CreateILoggerFactory(ContainerBuilder builder)
        {
            return builder.RegisterType<Factory>().As<ICefSharpLoggerFactory>().SingleInstance();
        }
    }
}
