/*
 * Stand-in for RestSharp.Serializers.NewtonsoftJson fitted to RestSharp 106 (the served package
 * needs RestSharp 108): UseNewtonsoftJson makes the client write and read JSON bodies with
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serialization;

namespace RestSharp.Serializers.NewtonsoftJson
{
    public static class RestClientExtensions
    {
        public static IRestClient UseNewtonsoftJson(this IRestClient client)
            => client.UseSerializer(() => new JsonNetSerializer());
    }

    internal sealed class JsonNetSerializer : IRestSerializer
    {
        public string[] SupportedContentTypes { get; } = { "application/json", "text/json", "text/x-json", "*+json" };

        public DataFormat DataFormat => DataFormat.Json;

        public string ContentType { get; set; } = "application/json";

        public string Serialize(object obj) => JsonConvert.SerializeObject(obj);

        public string Serialize(Parameter parameter) => Serialize(parameter.Value);

        public T Deserialize<T>(IRestResponse response) => JsonConvert.DeserializeObject<T>(response.Content);
    }
}
