/*
 * Turns a CustomLoggerConfiguration into a Serilog logger that writes to a daily rolling file and
 * optionally to the console, using the same plain-text template or JSON formatter for both sinks.
 */
using System;
using System.IO;
using Serilog;
using Serilog.Events;
using Serilog.Formatting.Json;

namespace Peldera.Logging.Logger
{
    /// <summary>
    /// Builds the Serilog logger described by a <see cref="CustomLoggerConfiguration"/>.
    /// </summary>
    public sealed class ExtendedLoggerFactory
    {
        private const string OutputTemplate = "[{Timestamp:HH:mm:ss} {Level:u3}] {SourceContext}: {Message:lj}{NewLine}{Exception}";

        private readonly CustomLoggerConfiguration _configuration;

        public ExtendedLoggerFactory(CustomLoggerConfiguration configuration)
        {
            _configuration = configuration;
        }

        public ILogger CreateLogger()
        {
            var loggerConfiguration = new LoggerConfiguration()
                .MinimumLevel.Is(Enum.Parse<LogEventLevel>(_configuration.LogEventLevel ?? nameof(LogEventLevel.Information), true));
            // Daily rolling puts the date after the hyphen, before the extension, so each day
            // writes its own file; a null location resolves the file against the working
            // directory.
            var logFile = Path.Combine(_configuration.LogFileLocation ?? string.Empty, "ScaResolver-.log");
            if (_configuration.Pretty)
            {
                loggerConfiguration.WriteTo.File(logFile, outputTemplate: OutputTemplate, rollingInterval: RollingInterval.Day);
            }
            else
            {
                loggerConfiguration.WriteTo.File(new JsonFormatter(), logFile, rollingInterval: RollingInterval.Day);
            }

            if (_configuration.EnableStdout)
            {
                if (_configuration.Pretty)
                {
                    loggerConfiguration.WriteTo.Console(outputTemplate: OutputTemplate);
                }
                else
                {
                    loggerConfiguration.WriteTo.Console(new JsonFormatter());
                }
            }

            return loggerConfiguration.CreateLogger();
        }
    }
}
