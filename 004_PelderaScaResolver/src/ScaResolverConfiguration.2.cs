using Config.Net;
using Serilog.Events;

namespace Peldera.ScaResolver
{
    public interface IScaResolverConfiguration
    {
        string ProjectName { get; }

        /// <summary>
        /// Config.Net supplies these defaults when a value is not set.
        /// </summary>
        [Option(DefaultValue = true)]
        bool ShouldResolveDependenciesLocally { get; }

        [Option(DefaultValue = "")]
        string ExcludePatterns { get; }

        [Option(DefaultValue = "logs")]
        string LogsDirectory { get; }

        [Option(DefaultValue = LogEventLevel.Information)]
        LogEventLevel LogLevel { get; }

        [Option(DefaultValue = SeverityThreshold.None)]
        SeverityThreshold SeverityThreshold { get; }

        string Account { get; }

        string Username { get; }

        [Option(DefaultValue = 5)]
        int ScanReportWaitForFinishDelayInSeconds { get; }

        /// <summary>
        /// int.MaxValue means the report is polled until it finishes, one delay apart.
        /// </summary>
        [Option(DefaultValue = int.MaxValue)]
        int ScanReportMaxRetires { get; }

        string AuthenticationServerUrl { get; }

        string ServerUrl { get; }

        /// <summary>
        /// Writable so the value can be set after loading.
        /// </summary>
        string ScaAppUrl { get; set; }
    }

    /// <summary>
    /// Members run from Low to High, with None last as the value that disables the threshold check.
    /// </summary>
    public enum SeverityThreshold
    {
        Low,
        Medium,
        High,
        None
    }
}
