/*
 * Facade for the whole scan workflow: it checks arguments and hands each step to the access
 * control, project management, scan runner or risk management client. AnalyzeRiskAsync starts the
 * scan on the scan runner. It then samples the scan status at a configured interval until the
 * status is Failed or Done or the retry limit is used up. It asks for the risk report id only when
 * the final status is Done. The project id from GetOrCreateProjectAsync feeds CreateScanAsync, and
 * the report id in the result feeds the summary and warning queries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.SourceResolver;


namespace Peldera.ScaAppClient
{
    public sealed class ScaAppClient : IScaAppClient
    {
        /// <summary>
        /// Supplies the teams for new projects and the polling delay and retry limit.
        /// </summary>
        private readonly IScaAppClientConfiguration _scaAppConfiguration;
        private readonly IScanServiceClient _scanServiceClient;
        private readonly IAccessControlClient _accessControlClient;
        private readonly IProjectManagementServiceClient _projectManagementServiceClient;
        private readonly IRiskManagementServiceClient _riskManagementServiceClient;


        public ScaAppClient(
            IScaAppClientConfiguration scaAppClientConfiguration,
            IScanServiceClient scanServiceClient,
            IAccessControlClient accessControlClient,
            IProjectManagementServiceClient projectManagementServiceClient,
            IRiskManagementServiceClient riskManagementServiceClient)
        {
            _scaAppConfiguration = scaAppClientConfiguration;
            _scanServiceClient = scanServiceClient;
            _accessControlClient = accessControlClient;
            _projectManagementServiceClient = projectManagementServiceClient;
            _riskManagementServiceClient = riskManagementServiceClient;
        }

        /// <summary>
        /// Must come before the other calls, because the service clients take their Bearer header
        /// from this same access control client, which keeps these credentials and the token.
        /// </summary>
        public async Task AuthenticateAsync(AccessControlCredentials accessControlCredentials)
        {
            Ensure.NotNull(nameof(accessControlCredentials), accessControlCredentials);

            await _accessControlClient.AuthenticateAsync(accessControlCredentials);
        }

        public async Task<Guid> GetOrCreateProjectAsync(string projectName)
        {
            Ensure.NotNullOrWhitespace(nameof(projectName), projectName);

            // The create call runs only when the lookup returns null, which happens when the server
            // answers that the project is not found, so the caller either gets an id or an exception.
            return await _projectManagementServiceClient.GetProjectIdAsync(projectName) ??
                   await _projectManagementServiceClient.CreateProjectAsync(
                       projectName,
                       _scaAppConfiguration.ProjectTeams);
        }

        public async Task<ScaAppResult> AnalyzeRiskAsync(SourceResolverResult sourceResolverResult, Guid scanId)
        {
            Ensure.NotNull(nameof(sourceResolverResult), sourceResolverResult);

            await _scanServiceClient.StartScanAsync(sourceResolverResult, scanId);

            ScanStatusCode scanStatus = await SampleRequestStateUntilFinishedAsync(scanId);

            // Only Done triggers the report id call; Failed or any other final status leaves
            // Guid.Empty, and the URL, summary and warnings stay unset here.
            return new ScaAppResult
            {
                ScanId = scanId,
                ScanStatusCode = scanStatus,
                RiskReportId = scanStatus == ScanStatusCode.Done
                    ? await GetRiskReportIdAsync(scanId) : Guid.Empty
            };
        }

        public async Task<Guid> CreateScanAsync(Guid projectId, ScanOrigin scanOrigin)
        {
            Ensure.NotNull(nameof(projectId), projectId);

            return await _riskManagementServiceClient.CreateScanAsync(projectId, scanOrigin);
        }

        public async Task<ScanStatusCode> GetScanStatusAsync(Guid scanId)
        {
            Ensure.NotNull(nameof(scanId), scanId);

            return await _riskManagementServiceClient.GetScanStatusAsync(scanId);
        }

        private async Task<Guid> GetRiskReportIdAsync(Guid scanId)
        {
            Ensure.NotNull(nameof(scanId), scanId);

            return await _riskManagementServiceClient.GetRiskReportIdAsync(scanId);
        }

        public async Task<RiskReportSummaryDto> GetRiskReportSummaryAsync(Guid riskReportId)
        {
            Ensure.NotNull(nameof(riskReportId), riskReportId);

            return await _riskManagementServiceClient.GetRiskReportSummaryAsync(riskReportId);
        }

        public async Task<IReadOnlyCollection<RiskReportWarningDto>> GetRiskReportWarningsAsync(Guid riskReportId)
        {
            Ensure.NotNull(nameof(riskReportId), riskReportId);

            return await _riskManagementServiceClient.GetRiskReportWarningsAsync(riskReportId);
        }

        public async Task UploadManifestFilesAsync(
            IReadOnlyCollection<FileStream> manifestFiles,
            string scanPath,
            Guid scanId)
        {
            Ensure.NotNull(nameof(scanId), scanId);
            Ensure.NotNull(nameof(manifestFiles), manifestFiles);
            Ensure.NotNull(nameof(scanPath), scanPath);

            // Null was rejected above, so this returns early only for an empty collection and
            // skips the service call.
            if (manifestFiles.IsNullOrEmpty())
            {
                return;
            }

            await _riskManagementServiceClient.UploadManifestFilesAsync(manifestFiles, scanPath, scanId);
        }

        /// <summary>
        /// Each sample calls GetScanStatusAsync. The predicate treats Failed and Done as final, and
        /// the configured seconds and retry count set the spacing and the limit of the samples.
        /// </summary>
        private async Task<ScanStatusCode> SampleRequestStateUntilFinishedAsync(Guid scanId) => await
            new Func<Task<ScanStatusCode>>(async () => await GetScanStatusAsync(scanId)).RunPeriodicUntilAsync(
                TimeSpan.FromSeconds(_scaAppConfiguration.ScanReportWaitForFinishDelayInSeconds),
                default,
                status => status == ScanStatusCode.Failed || status == ScanStatusCode.Done,
                _scaAppConfiguration.ScanReportMaxRetires);
    }
}
