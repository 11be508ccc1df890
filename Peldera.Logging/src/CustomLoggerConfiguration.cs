namespace Peldera.Logging.Logger
{
    public sealed class CustomLoggerConfiguration
    {
        /// <summary>
        /// Plain text lines when true, one JSON object per event otherwise.
        /// </summary>
        public bool Pretty { get; set; }

        /// <summary>
        /// Directory that receives the log file.
        /// </summary>
        public string LogFileLocation { get; set; }

        public bool EnableStdout { get; set; }

        /// <summary>
        /// Minimum level, by Serilog's LogEventLevel name, e.g. Debug or Information.
        /// </summary>
        public string LogEventLevel { get; set; }
    }
}
