/*
 * Risk report summary as parsed from the summary endpoint: vulnerability counts by severity,
 * package totals and creation time.
 */
using System;


namespace Peldera.ScaAppClient
{
    public sealed class RiskReportSummaryDto
    {
        public string RiskReportId { get; set; }

        public int HighVulnerabilityCount { get; set; }

        public int MediumVulnerabilityCount { get; set; }

        public int LowVulnerabilityCount { get; set; }

        public int TotalPackages { get; set; }

        public int DirectPackages { get; set; }

        public DateTime CreatedOn { get; set; }
    }
}
