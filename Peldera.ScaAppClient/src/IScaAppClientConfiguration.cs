/*
 * Client settings: server and authentication URLs, the teams assigned to new projects, and the
 * delay and retry limit for status polling.
 */
using System.Collections.Generic;


namespace Peldera.ScaAppClient
{
    public interface IScaAppClientConfiguration
    {
        int ScanReportWaitForFinishDelayInSeconds { get; set; }

        int ScanReportMaxRetires { get; set; }

        string ServerUrl { get; set; }

        string AuthenticationServerUrl { get; set; }

        IReadOnlyCollection<string> ProjectTeams { get; set; }
    }
}
