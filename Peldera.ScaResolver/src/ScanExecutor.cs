/*
 * Runs one dependency scan from start to finish: optional authentication, getting or creating the
 * project, opening a scan, resolving dependencies locally, uploading the resolved manifest files,
 * and requesting risk analysis. Each client call takes an id returned by an earlier one, so the
 * order of calls matters. The report summary, warnings and link are fetched only when analysis
 * ends with status Done.
 */
using Peldera.Infra;
using Peldera.ScaAppClient;
using Peldera.SourceResolver;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Peldera.ScaResolver
{
    public sealed class ScanExecutor
    {
        private readonly IScaAppClient _scaAppClient;
        private readonly ISourceResolver _sourceResolver;

        public ScanExecutor(IScaAppClient scaAppClient, ISourceResolver sourceResolver)
        {
            _scaAppClient = scaAppClient;
            _sourceResolver = sourceResolver;
        }

        public async Task<ScaAppResult> ScanProjectAsync(string projectName,
            string scanPath,
            ScanArguments scanArguments,
            AccessControlCredentials accessControlCredentials,
            string scaAppUrl)
        {
            Ensure.NotNullOrWhitespace(nameof(projectName), projectName);
            Ensure.NotNull(nameof(scanArguments), scanArguments);
            Ensure.NotNullOrWhitespace(nameof(scaAppUrl), scaAppUrl);


            if (accessControlCredentials != null)
            {
                await _scaAppClient.AuthenticateAsync(accessControlCredentials);
            }

            var projectId = await _scaAppClient.GetOrCreateProjectAsync(projectName);
            // The scan is created before dependencies are resolved, so a resolver exception is
            // raised after the scan id already exists.
            var scanId = await _scaAppClient.CreateScanAsync(projectId, ScanOrigin.Cli);

            var sourceResolverResult = await _sourceResolver.ScanProjectAsync(scanPath, scanArguments);
            // Streams are opened only after resolution succeeds, one per dependency resolution
            // result.
            var manifestFiles = GetManifestFiles(sourceResolverResult, scanPath);
            try
            {
                await _scaAppClient.UploadManifestFilesAsync(manifestFiles, scanPath, scanId);
            }
            finally
            {
                // Disposal sits in finally so every stream is closed whether or not the upload
                // throws; any exception still propagates.
                foreach (var manifestFile in manifestFiles)
                {
                    manifestFile.Dispose();
                }
            }

            // Analysis receives the whole resolver result, not only the uploaded files.
            var scanResult = await _scaAppClient.AnalyzeRiskAsync(sourceResolverResult, scanId);

            // Any status other than Done returns early, without fetching the summary, warnings or
            // link.
            if (scanResult.ScanStatusCode != ScanStatusCode.Done)
            {
                return scanResult;
            }

            scanResult.RiskReportSummary = await _scaAppClient.GetRiskReportSummaryAsync(scanResult.RiskReportId);
            scanResult.RiskReportWarnings = await _scaAppClient.GetRiskReportWarningsAsync(scanResult.RiskReportId);
            scanResult.RiskReportUrl = BuildRiskReportLink(scaAppUrl, projectId.ToString(), scanResult.RiskReportId.ToString());

            return scanResult;
        }

        private static string BuildRiskReportLink(string scaAppUrl, string projectId, string riskReportId)
        {
            // TrimEnd removes all trailing slashes, so the base never produces a double slash; for
            // example, base "app/" with project 7 and report 12 gives
            // "app/#/projects/7/reports/12/packages/all".
            return scaAppUrl.TrimEnd('/') + "/#/projects/" + projectId + "/reports/" + riskReportId + "/packages/all";
        }

        /// <summary>
        /// Opens every manifest for reading; a missing file throws FileNotFoundException after the
        /// streams already opened are disposed. The caller disposes the returned streams.
        /// </summary>
        private static IReadOnlyCollection<FileStream> GetManifestFiles(SourceResolverResult sourceResolverResult, string path)
        {
            var manifestFiles = new List<FileStream>();
            try
            {
                foreach (var result in sourceResolverResult.DependencyResolutionResults)
                {
                    // PackageManagerFile is joined to the scan path; if it is rooted, Path.Combine
                    // returns it unchanged and ignores the scan path.
                    manifestFiles.Add(new FileStream(Path.Combine(path, result.PackageManagerFile), FileMode.Open, FileAccess.Read));
                }

                return manifestFiles;
            }
            catch
            {
                manifestFiles.ForEach(f => f.Dispose());
                throw;
            }
        }
    }
}
