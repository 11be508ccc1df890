/*
 * Contract for handing a source resolver result to the scan runner to start a scan.
 */
using System;
using System.Threading.Tasks;
using Peldera.SourceResolver;


namespace Peldera.ScaAppClient
{
    public interface IScanServiceClient
    {
        Task StartScanAsync(SourceResolverResult sourceResolverResult, Guid scanId);
    }
}
