/*
 * Thrown when a service call fails or its reply can't be used. The message holds the operation
 * name, then the status code in parentheses on its own line, then the raw content.
 */
using System;
using RestSharp;


namespace Peldera.ScaAppClient
{
    public sealed class UnexpectedScaAppResponseException : ScaAppClientException
    {
        public UnexpectedScaAppResponseException(string scaAppOperation, IRestResponse response)
            : base(
                $"Received an unexpected ScaApp response while attempting to perform \"{scaAppOperation}\"" +
                $"{Environment.NewLine}({response.StatusCode}){Environment.NewLine}" +
                $"Content:{response.Content}")
        {
        }
    }
}
