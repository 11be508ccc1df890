/*
 * Public surface of the client. Authentication comes first. The project id feeds scan creation,
 * manifests are uploaded relative to a scan path, and the risk report id returned by
 * AnalyzeRiskAsync feeds the summary and warning queries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Peldera.SourceResolver;


namespace Peldera.ScaAppClient
{
    public interface IScaAppClient
    {
        Task AuthenticateAsync(AccessControlCredentials accessControlCredentials);

        Task<Guid> GetOrCreateProjectAsync(string projectName);

        Task<ScaAppResult> AnalyzeRiskAsync(SourceResolverResult sourceResolverResult, Guid scanId);

        Task<Guid> CreateScanAsync(Guid projectId, ScanOrigin scanOrigin);

        Task<ScanStatusCode> GetScanStatusAsync(Guid scanId);

        Task<RiskReportSummaryDto> GetRiskReportSummaryAsync(Guid riskReportId);

        Task<IReadOnlyCollection<RiskReportWarningDto>> GetRiskReportWarningsAsync(Guid riskReportId);

        Task UploadManifestFilesAsync(
            IReadOnlyCollection<FileStream> manifestFiles,
            string scanPath,
            Guid scanId);
    }
}
