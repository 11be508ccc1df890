/*
 * Signals that the token request to the authentication server got a non-success reply, and puts
 * its HTTP status code in the message.
 */
using System.Net;


namespace Peldera.ScaAppClient
{
    public sealed class AuthenticationFailedException : ScaAppClientException
    {
        public AuthenticationFailedException(HttpStatusCode statusCode, System.Exception innerException = null)
            : base($"Failed to authenticate client with authentication server (Code {statusCode})", innerException)
        {
        }
    }
}
