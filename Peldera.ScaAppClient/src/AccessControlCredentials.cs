/*
 * Immutable credential holder that rejects a null or blank username, password or tenant at
 * construction. The username and password are kept in a NetworkCredential and exposed read-only.
 */
using System.Net;
using Peldera.Infra;


namespace Peldera.ScaAppClient
{
    public sealed class AccessControlCredentials
    {
        private readonly NetworkCredential _credentials;

        public string Username => _credentials.UserName;

        public string Password => _credentials.Password;

        public string Tenant { get; }


        public AccessControlCredentials(string username, string password, string tenant)
        {
            Ensure.NotNullOrWhitespace(nameof(username), username);
            Ensure.NotNullOrWhitespace(nameof(password), password);
            Ensure.NotNullOrWhitespace(nameof(tenant), tenant);

            _credentials = new NetworkCredential(username, password);
            Tenant = tenant;
        }
    }
}
