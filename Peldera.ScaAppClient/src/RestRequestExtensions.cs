/*
 * Adds an authorization header, given as the name/value pair that the access control client
 * returns, to a request.
 */
using RestSharp;


namespace Peldera.ScaAppClient
{
    public static class RestRequestExtensions
    {
        public static void AuthorizeRequest(this RestRequest restRequest, (string name, string value) authorizationHeader)
        {
            (string name, string value) = authorizationHeader;

            restRequest.AddHeader(name, value);
        }
    }
}
