/*
 * Outcome of a risk analysis. RiskReportId is Guid.Empty unless the scan ended Done, and
 * AnalyzeRiskAsync leaves the URL, summary and warnings unset.
 */
using System;
using System.Collections.Generic;


namespace Peldera.ScaAppClient
{
    public sealed class ScaAppResult
    {
        public Guid RiskReportId { get; set; }

        public Guid ScanId { get; set; }

        public ScanStatusCode ScanStatusCode { get; set; }

        public string RiskReportUrl { get; set; }

        public IReadOnlyCollection<RiskReportWarningDto> RiskReportWarnings { get; set; }

        public RiskReportSummaryDto RiskReportSummary { get; set; }
    }
}
