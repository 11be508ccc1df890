/*
 * Decides whether a risk report summary breaks a severity threshold. A threshold fails on any
 * vulnerability at its own level or above, so Low is the strictest setting and High fails only on
 * high findings.
 */
using Peldera.ScaAppClient;

namespace Peldera.ScaResolver
{
    public static class ScanRiskCalculator
    {
        public static bool IsThresholdExceeded(RiskReportSummaryDto riskReportSummary, SeverityThreshold severityThreshold)
        {
            if (riskReportSummary.HighVulnerabilityCount > 0 && (severityThreshold == SeverityThreshold.High ||
                                                                 severityThreshold == SeverityThreshold.Medium ||
                                                                 severityThreshold == SeverityThreshold.Low))
            {
                return true;
            }

            if (riskReportSummary.MediumVulnerabilityCount > 0 && (severityThreshold == SeverityThreshold.Medium ||
                                                                   severityThreshold == SeverityThreshold.Low))
            {
                return true;
            }

            if (riskReportSummary.LowVulnerabilityCount > 0 && severityThreshold == SeverityThreshold.Low)
            {
                return true;
            }

            // Reached when every relevant count is zero or the threshold is none of the three
            // levels; for example, Medium with only low findings returns false.
            return false;
        }
    }
}
