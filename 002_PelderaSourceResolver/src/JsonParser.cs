using System.IO;
using Newtonsoft.Json;

namespace Peldera.SourceResolver
{
    public interface IJsonFileParser
    {
        T Parse<T>(string filePath);

        T ParseString<T>(string json);
    }

    public sealed class JsonParser : IJsonFileParser
    {
        public T Parse<T>(string filePath) => ParseString<T>(File.ReadAllText(filePath));

        public T ParseString<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
