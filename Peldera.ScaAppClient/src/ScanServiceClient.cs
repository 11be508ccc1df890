/*
 * Starts a scan on the scan runner by posting the source resolver result and the scan id to the
 * result endpoint, with a Bearer header from the access control client. A non-success reply throws
 * UnexpectedScaAppResponseException.
 */
using System;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.SourceResolver;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;


namespace Peldera.ScaAppClient
{
    public sealed class ScanServiceClient : IScanServiceClient
    {
        private readonly IAccessControlClient _accessControlClient;
        private readonly RestClient _restClient;


        public ScanServiceClient(IScaAppClientConfiguration clientConfiguration, IAccessControlClient accessControlClient)
        {
            _accessControlClient = accessControlClient;
            _restClient = new RestClient(clientConfiguration.ServerUrl + "/scan-runner/scans");
            // Json.NET serializes the request bodies here, so the nested source resolver result is
            // written by Newtonsoft rather than by RestSharp's default serializer.
            _restClient.UseNewtonsoftJson();
        }

        public async Task StartScanAsync(SourceResolverResult sourceResolverResult, Guid scanId)
        {
            var request = new RestRequest("result", Method.POST);
            request.AuthorizeRequest(await _accessControlClient.GetAuthorizationHeaderAsync());
            request.AddJsonBody(new StartProjectScanDto(sourceResolverResult, scanId));

            IRestResponse response = await _restClient.ExecuteAsync(request);
            if (!response.IsSuccessful)
            {
                throw new UnexpectedScaAppResponseException(nameof(StartScanAsync), response);
            }
        }
    }
}
