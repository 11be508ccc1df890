/*
 * Common base of this client's exception types, so callers can catch all of them with one clause.
 */
using System;


namespace Peldera.ScaAppClient
{
    public class ScaAppClientException : Exception
    {
        public ScaAppClientException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
