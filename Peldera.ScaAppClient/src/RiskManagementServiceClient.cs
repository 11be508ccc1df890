/*
 * Client for the risk management endpoints: scan creation, status, risk report id, report summary
 * and warnings, and manifest upload. Every request first asks the access control client for a
 * Bearer header, so authentication must already have happened. Failures differ by call. Summary,
 * warnings, scan creation and status throw UnexpectedScaAppResponseException. The report id lookup
 * throws RiskReportNotFoundException whenever the body isn't a GUID. A failed manifest upload is
 * only logged as a warning, and the loop goes on to the next file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.SourceResolver;
using Newtonsoft.Json;
using RestSharp;


namespace Peldera.ScaAppClient
{
    public sealed class RiskManagementServiceClient : IRiskManagementServiceClient
    {
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IAccessControlClient _accessControlClient;
        /// <summary>
        /// Parses the summary and warnings bodies; the other calls use JsonConvert directly.
        /// </summary>
        private readonly IJsonFileParser _jsonFileParser;
        private readonly RestClient _restClient;


        public RiskManagementServiceClient(IScaAppClientConfiguration clientConfiguration, IAccessControlClient accessControlClient, IJsonFileParser jsonFileParser)
        {
            _accessControlClient = accessControlClient;
            _jsonFileParser = jsonFileParser;
            // Relative request paths such as scans/{id}/status are appended to this base.
            _restClient = new RestClient(clientConfiguration.ServerUrl + "/risk-management");
        }

        public async Task<RiskReportSummaryDto> GetRiskReportSummaryAsync(Guid riskReportId)
        {
            var request = new RestRequest($"riskReports/{riskReportId}/summary");
            request.AuthorizeRequest(await _accessControlClient.GetAuthorizationHeaderAsync());

            IRestResponse response = await _restClient.ExecuteAsync(request);
            if (!response.IsSuccessful)
            {
                throw new UnexpectedScaAppResponseException(nameof(GetRiskReportSummaryAsync), response);
            }

            return _jsonFileParser.ParseString<RiskReportSummaryDto>(response.Content);
        }

        public async Task<IReadOnlyCollection<RiskReportWarningDto>> GetRiskReportWarningsAsync(Guid riskReportId)
        {
            var request = new RestRequest($"riskReports/{riskReportId}/warnings");
            request.AuthorizeRequest(await _accessControlClient.GetAuthorizationHeaderAsync());

            IRestResponse response = await _restClient.ExecuteAsync(request);
            if (!response.IsSuccessful)
            {
                throw new UnexpectedScaAppResponseException(nameof(GetRiskReportWarningsAsync), response);
            }

            return _jsonFileParser.ParseString<IReadOnlyCollection<RiskReportWarningDto>>(response.Content);
        }

        public async Task<Guid> CreateScanAsync(
            Guid projectId,
            ScanOrigin scanOrigin)
        {
            var request = new RestRequest("scans", Method.POST);
            request.AuthorizeRequest(await _accessControlClient.GetAuthorizationHeaderAsync());
            // ScanOrigin is sent by name, e.g. Cli, because of the converter on CreateScanDto.
            request.AddJsonBody(new CreateScanDto
            {
                ProjectId = projectId,
                ScanOrigin = scanOrigin,
            });

            return ParseScanIdResponse(await _restClient.ExecuteAsync(request), nameof(CreateScanAsync));
        }

        public async Task<ScanStatusCode> GetScanStatusAsync(Guid scanId)
        {
            var request = new RestRequest($"scans/{scanId}/status");
            request.AuthorizeRequest(await _accessControlClient.GetAuthorizationHeaderAsync());

            IRestResponse response = await _restClient.ExecuteAsync(request);
            // Both conditions must hold: a 2xx reply and a Name that Enum.TryParse maps to a
            // ScanStatusCode. For example, Name "Scanning" gives Scanning, while an error reply or
            // an unknown name throws. The match is case-sensitive.
            if (response.IsSuccessful &&
                Enum.TryParse(JsonConvert.DeserializeObject<ScanStatusDto>(response.Content).Name, out ScanStatusCode scanStatusCode))
            {
                return scanStatusCode;
            }

            throw new UnexpectedScaAppResponseException(nameof(GetScanStatusAsync), response);
        }

        public async Task<Guid> GetRiskReportIdAsync(Guid scanId)
        {
            var request = new RestRequest($"scans/{scanId}/RiskReportId");
            request.AuthorizeRequest(await _accessControlClient.GetAuthorizationHeaderAsync());

            IRestResponse response = await _restClient.ExecuteAsync(request);
            // The response status isn't checked here. Surrounding quotes are stripped so that a
            // JSON string holding a GUID parses, and an error body fails the parse and ends in
            // RiskReportNotFoundException.
            if (Guid.TryParse(response.Content.Trim('"'), out Guid result))
            {
                return result;
            }

            throw new RiskReportNotFoundException(scanId);
        }

        public async Task UploadManifestFilesAsync(
            IReadOnlyCollection<FileStream> manifestFiles,
            string scanPath,
            Guid scanId)
        {
            // Files are uploaded one after another, each awaited in turn; a failed upload doesn't
            // stop the rest.
            foreach (FileStream manifestFile in manifestFiles)
            {
                await UploadManifestFileAsync(manifestFile, scanPath, scanId);
            }
        }

        private async Task UploadManifestFileAsync(FileStream manifestFile, string scanPath, Guid scanId)
        {
            var request = new RestRequest($"manifests/{scanId}", Method.POST);
            // The header is fetched for each file, so a token that expires during the loop is
            // renewed.
            request.AuthorizeRequest(await _accessControlClient.GetAuthorizationHeaderAsync());

            string manifestFullPath = manifestFile.Name;
            // Filepath is the manifest location relative to scanPath; e.g. scanPath /repo and file
            // /repo/src/package.json give src/package.json.
            string relativePath = Path.GetRelativePath(scanPath, manifestFullPath);
            string fileName = Path.GetFileName(manifestFullPath);
            byte[] bytes = await manifestFile.ToBytesAsync();

            // The bytes go into a multipart part named File under the bare file name.
            request.AddFile(name: "File", bytes, fileName);
            request.AddParameter("Filepath", relativePath);

            IRestResponse response = await _restClient.ExecuteAsync(request);
            // A failure is logged with the path, error message and response status, and the method
            // then returns normally.
            if (!response.IsSuccessful)
            {
                Logger.Warning($"Failed Uploading manifest manifestFullPath={manifestFullPath}, ErrorMessage={response.ErrorMessage}, " +
                               $"{nameof(response.ResponseStatus)}={response.ResponseStatus}");
            }
        }

        /// <summary>
        /// Used by CreateScanAsync: throws on a non-success reply, otherwise reads ScanId from the
        /// JSON body.
        /// </summary>
        private static Guid ParseScanIdResponse(IRestResponse response, string scaAppOperation)
        {
            if (!response.IsSuccessful)
            {
                throw new UnexpectedScaAppResponseException(scaAppOperation, response);
            }

            return JsonConvert.DeserializeObject<ScanDto>(response.Content).ScanId;
        }
    }
}
