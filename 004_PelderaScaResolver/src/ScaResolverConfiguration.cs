using System.Collections.Generic;
using Peldera.ScaAppClient;
using Serilog.Events;

namespace Peldera.ScaResolver
{
    /// <summary>
    /// One object serves both as the resolver's settings and as the client configuration handed to
    /// the container.
    /// </summary>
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
        /// <summary>
        /// Taken unchanged from the ini file; the command line cannot set it.
        /// </summary>
        public int ScanReportMaxRetires { get; set; }
        public string ServerUrl { get; set; }
        /// <summary>
        /// Never null after parsing; an empty list means no teams were given.
        /// </summary>
        public IReadOnlyCollection<string> ProjectTeams { get; set; }
        public string AuthenticationServerUrl { get; set; }
        public string Password { get; set; }
        public string ScaAppUrl { get; set; }
    }
}
