/*
 * Looks up and creates projects on the projects endpoint. Each request carries a Bearer header
 * fetched from the access control client, which logs in again if the token has expired. A lookup
 * answered with 404 returns null, which the facade takes as the cue to create the project; any
 * other failed lookup, and a failed creation, throws.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;


namespace Peldera.ScaAppClient
{
    public sealed class ProjectManagementServiceClient : IProjectManagementServiceClient
    {
        private readonly IAccessControlClient _accessControlClient;
        private readonly RestClient _restClient;


        public ProjectManagementServiceClient(IScaAppClientConfiguration clientConfiguration, IAccessControlClient accessControlClient)
        {
            _accessControlClient = accessControlClient;
            // Both calls use this base URL itself; the lookup adds only a name query parameter.
            _restClient = new RestClient(clientConfiguration.ServerUrl + "/risk-management/projects");
        }

        public async Task<Guid?> GetProjectIdAsync(string projectName)
        {
            var request = new RestRequest();
            request.AuthorizeRequest(await _accessControlClient.GetAuthorizationHeaderAsync());
            request.AddQueryParameter("name", projectName);

            IRestResponse response = await _restClient.ExecuteAsync(request);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            if (!response.IsSuccessful)
            {
                throw new UnexpectedScaAppResponseException(nameof(GetProjectIdAsync), response);
            }

            // A successful lookup body is read as a single project object, and only its id is
            // kept.
            return JsonConvert.DeserializeObject<ProjectDto>(response.Content).Id;
        }

        public async Task<Guid> CreateProjectAsync(string projectName, IReadOnlyCollection<string> assignedTeams)
        {
            var request = new RestRequest(Method.POST);
            request.AuthorizeRequest(await _accessControlClient.GetAuthorizationHeaderAsync());
            var projectJson = new CreateProjectDto
            {
                Name = projectName,
                AssignedTeams = assignedTeams,
            };
            request.AddJsonBody(projectJson);

            IRestResponse response = await _restClient.ExecuteAsync(request);
            if (!response.IsSuccessful)
            {
                throw new UnexpectedScaAppResponseException(nameof(CreateProjectAsync), response);
            }

            return JsonConvert.DeserializeObject<ProjectDto>(response.Content).Id;
        }
    }
}
