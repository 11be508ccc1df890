/*
 * Status reply whose Name is parsed into ScanStatusCode; Json.NET fills both values through the
 * constructor.
 */
using Newtonsoft.Json;


namespace Peldera.ScaAppClient
{
    public sealed class ScanStatusDto
    {
        [JsonConstructor]
        public ScanStatusDto(string name, string message)
        {
            Name = name;
            Message = message;
        }


        public string Name { get; }

        public string Message { get; }
    }
}
