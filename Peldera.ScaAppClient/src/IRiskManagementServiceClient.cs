/*
 * Contract for the risk management service: creating scans and reading their status, resolving a
 * scan's risk report id, reading that report's summary and warnings, and uploading manifest files
 * for a scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;


namespace Peldera.ScaAppClient
{
    public interface IRiskManagementServiceClient
    {
        Task<RiskReportSummaryDto> GetRiskReportSummaryAsync(Guid riskReportId);

        Task<IReadOnlyCollection<RiskReportWarningDto>> GetRiskReportWarningsAsync(Guid riskReportId);

        Task<Guid> CreateScanAsync(Guid projectId, ScanOrigin scanOrigin);

        Task<ScanStatusCode> GetScanStatusAsync(Guid scanId);

        Task<Guid> GetRiskReportIdAsync(Guid scanId);

        Task UploadManifestFilesAsync(IReadOnlyCollection<FileStream> manifestFiles, string scanPath, Guid scanId);
    }
}
