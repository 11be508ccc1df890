/*
 * Thrown when the risk report id lookup for a scan returns no parsable GUID; the message names the
 * scan id.
 */
using System;


namespace Peldera.ScaAppClient
{
    public sealed class RiskReportNotFoundException : ScaAppClientException
    {
        public RiskReportNotFoundException(Guid scanId)
            : base($"A risk report was not found for scan {scanId}")
        {
        }
    }
}
