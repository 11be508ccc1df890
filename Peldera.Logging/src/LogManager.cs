/*
 * Initialize replaces the shared Serilog logger; GetCurrentClassLogger names a wrapper after the
 * calling class, and each wrapper routes its level methods through one Write that adds
 * SourceContext and the optional data object.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Peldera.Logging.Abstractions.Interfaces;
using Serilog.Events;

namespace Peldera.Logging.Logger
{
    /// <summary>
    /// Hands out loggers named after their class. They look up the current Serilog logger on each
    /// call, so a logger taken before <see cref="Initialize"/> writes through the configuration set
    /// later; until then events are dropped.
    /// </summary>
    public static class LogManager
    {
        private static Serilog.ILogger _logger = Serilog.Core.Logger.None;

        public static void Initialize(ExtendedLoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger();
        }

        /// <summary>
        /// Without NoInlining the JIT could inline this method into its caller, and frame 1 would
        /// then be the caller's caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IExtendedLogger GetCurrentClassLogger()
        {
            // A frame whose method is unknown gives null, and the logger is then named Unknown.
            var callerType = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return new ExtendedLogger(callerType?.FullName ?? "Unknown");
        }

        private sealed class ExtendedLogger : IExtendedLogger
        {
            private readonly string _sourceContext;

            public ExtendedLogger(string sourceContext)
            {
                _sourceContext = sourceContext;
            }

            public void Debug(string message, object data) => Write(LogEventLevel.Debug, message, null, data);
            public void Debug(string message, Exception exception = null, object data = null) => Write(LogEventLevel.Debug, message, exception, data);
            public void Info(string message, object data) => Write(LogEventLevel.Information, message, null, data);
            public void Info(string message, Exception exception = null, object data = null) => Write(LogEventLevel.Information, message, exception, data);
            public void Warning(string message, Exception exception = null, object data = null) => Write(LogEventLevel.Warning, message, exception, data);
            public void Error(string message, Exception exception = null, object data = null) => Write(LogEventLevel.Error, message, exception, data);

            private void Write(LogEventLevel level, string message, Exception exception, object data)
            {
                // A contextual logger is built on every call, so each event carries SourceContext.
                var logger = _logger.ForContext("SourceContext", _sourceContext);
                if (data == null)
                {
                    // The :l format writes the message string without quotes; message text is
                    // passed as a property, so braces in it are not read as template holes.
                    logger.Write(level, exception, "{Message:l}", message);
                }
                else
                {
                    // The @ operator makes Serilog destructure data into its properties instead of
                    // calling ToString.
                    logger.Write(level, exception, "{Message:l} {@Data}", message, data);
                }
            }
        }
    }
}
