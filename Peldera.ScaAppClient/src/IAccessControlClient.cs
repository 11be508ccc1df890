/*
 * Contract for signing in and handing out an authorization header as a name and value.
 */
using System.Threading.Tasks;


namespace Peldera.ScaAppClient
{
    public interface IAccessControlClient
    {
        Task AuthenticateAsync(AccessControlCredentials accessControlCredentials);

        Task<(string headerName, string headerValue)> GetAuthorizationHeaderAsync();
    }
}
