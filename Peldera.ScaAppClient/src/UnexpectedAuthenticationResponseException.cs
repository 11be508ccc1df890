/*
 * Thrown when a successful token reply has no access token or a token type other than Bearer; the
 * raw reply body goes into the message.
 */
using System;


namespace Peldera.ScaAppClient
{
    public sealed class UnexpectedAuthenticationResponseException : ScaAppClientException
    {
        public UnexpectedAuthenticationResponseException(string response, Exception innerException = null)
            : base($"Received an unexpected response from the authentication server (Response: {response})", innerException)
        {
        }
    }
}
