/*
 * Holds the resolver's settings in two shapes. An interface is filled by Config.Net from the INI
 * file, with Option defaults applied when a key is absent, and a mutable class is filled by
 * command-line parsing. The class also implements IScaAppClientConfiguration, so the same object
 * configures the client container.
 */
using System.Collections.Generic;
using Config.Net;
using Peldera.ScaAppClient;
using Serilog.Events;

namespace Peldera.ScaResolver
{
    public class ScaResolverConfiguration : IScaResolverConfiguration, IScaAppClientConfiguration
    {
        public string ScanPath { get; set; }
        public string ProjectName { get; set; }
        public string Account { get; set; }
        public string Username { get; set; }
        public bool ShouldResolveDependenciesLocally { get; set; }
        public string ExcludePatterns { get; set; }
        public string LogsDirectory { get; set; }
        public LogEventLevel LogLevel { get; set; }
        public bool Quiet { get; set; }
        public SeverityThreshold SeverityThreshold { get; set; }
        public int ScanReportWaitForFinishDelayInSeconds { get; set; }
        public int ScanReportMaxRetires { get; set; }
        public string ServerUrl { get; set; }
        public IReadOnlyCollection<string> ProjectTeams { get; set; }
        public string AuthenticationServerUrl { get; set; }
        public string Password { get; set; }
        public string ScaAppUrl { get; set; }
    }

    public interface IScaResolverConfiguration
    {
        /// <summary>
        /// Members without a default, such as this one, Account, Username and the two server URLs,
        /// are the ones the parser rejects when they are still null.
        /// </summary>
        string ProjectName { get; }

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
        /// With the int.MaxValue default, the retry count has no practical limit unless the INI
        /// file sets one.
        /// </summary>
        [Option(DefaultValue = int.MaxValue)]
        int ScanReportMaxRetires { get; }

        string AuthenticationServerUrl { get; }

        string ServerUrl { get; }

        string ScaAppUrl { get; set; }
    }

    public enum SeverityThreshold
    {
        Low,
        Medium,
        High,
        None
    }
}
