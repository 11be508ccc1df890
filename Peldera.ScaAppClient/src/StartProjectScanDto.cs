/*
 * Body that starts a scan: the source resolver output paired with the scan id it belongs to,
 * posted by the scan runner client.
 */
using System;
using Peldera.SourceResolver;


namespace Peldera.ScaAppClient
{
    public sealed class StartProjectScanDto
    {
        public SourceResolverResult SourceResolverResult { get; set; }

        public Guid ScanId { get; set; }


        public StartProjectScanDto(SourceResolverResult sourceResolverResult, Guid scanId)
        {
            SourceResolverResult = sourceResolverResult;
            ScanId = scanId;
        }
    }
}
