/*
 * Gets an OAuth2 resource owner password token from the authentication server and turns it into a
 * Bearer Authorization header for the service clients. AuthenticateAsync must run before
 * GetAuthorizationHeaderAsync: it stores the credentials, which are reused to log in again
 * whenever the cached token has expired. Each token request is a form-encoded POST to the token
 * endpoint with a fixed scope and client id and with the tenant in acr_values.
 */
using System.Net;
using System.Threading.Tasks;
using Peldera.Infra;
using Newtonsoft.Json;
using RestSharp;


namespace Peldera.ScaAppClient
{
    public sealed class AccessControlClient : IAccessControlClient
    {
        private const string TokenEndpointPath = "identity/connect/token";
        private const string OAuthScope = "sca_api";
        private const string ClientId = "sca_resource_owner";

        private readonly RestClient _restClient;

        /// <summary>
        /// Assigned only after a successful reply that passes the token checks; null before the
        /// first login.
        /// </summary>
        private AccessControlToken _accessControlToken;
        /// <summary>
        /// Kept so that an expired token can be replaced without the caller passing credentials
        /// again.
        /// </summary>
        private AccessControlCredentials _accessControlCredentials;


        public AccessControlClient(IScaAppClientConfiguration clientConfiguration)
        {
            _restClient = new RestClient(clientConfiguration.AuthenticationServerUrl);
            _restClient.AddDefaultHeader("content-type", "application/x-www-form-urlencoded");
        }

        public async Task AuthenticateAsync(AccessControlCredentials accessControlCredentials)
        {
            Ensure.NotNull(nameof(accessControlCredentials), accessControlCredentials);

            _accessControlCredentials = accessControlCredentials;

            await AuthenticateResourceOwnerAsync();
        }

        public async Task<(string headerName, string headerValue)> GetAuthorizationHeaderAsync()
        {
            // Expiry is checked against the UTC clock on each call. An expired token leads to a
            // full password login with the stored credentials, not a refresh-token grant.
            if (_accessControlToken.IsActive())
            {
                return GenerateTokenAuthorizationHeader();
            }

            await RefreshTokenAsync();

            return GenerateTokenAuthorizationHeader();
        }


        private async Task AuthenticateResourceOwnerAsync()
        {
            IRestRequest resourceOwnerGrantRequest =
                CreateResourceOwnerGrantRequest(
                    _accessControlCredentials.Username,
                    _accessControlCredentials.Password,
                    _accessControlCredentials.Tenant);

            IRestResponse response = await _restClient.ExecuteAsync(resourceOwnerGrantRequest);
            // Any non-success status, including rejected credentials, throws here; the previously
            // cached token stays in place.
            if (!response.IsSuccessful)
            {
                throw new AuthenticationFailedException(response.StatusCode);
            }

            var token = JsonConvert.DeserializeObject<AccessControlToken>(response.Content);

            // The token type must equal Bearer exactly, case included.
            if (token.AccessToken.IsNullOrWhitespace() ||
                token.TokenType != "Bearer")
            {
                throw new UnexpectedAuthenticationResponseException(response.Content);
            }

            _accessControlToken = token;
        }

        private Task RefreshTokenAsync()
            => AuthenticateAsync(_accessControlCredentials);


        private static IRestRequest CreateResourceOwnerGrantRequest(string username, string password, string tenant)
        {
            var request = new RestRequest(TokenEndpointPath, Method.POST);
            request.AddParameter("grant_type", "password");
            request.AddParameter("scope", OAuthScope);
            request.AddParameter("client_id", ClientId);
            request.AddParameter("username", username);
            request.AddParameter("password", password);
            // The tenant is sent with a prefix, e.g. tenant acme becomes Tenant:acme.
            request.AddParameter("acr_values", "Tenant:" + tenant);

            return request;
        }

        private (string headerName, string headerValue) GenerateTokenAuthorizationHeader()
            => ("Authorization", "Bearer " + _accessControlToken.AccessToken);
    }
}
