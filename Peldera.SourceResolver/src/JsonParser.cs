/*
 * Newtonsoft-based JSON parser; Parse reads the whole file as text, then reuses ParseString.
 */
using System.IO;
using Newtonsoft.Json;

namespace Peldera.SourceResolver
{
    public sealed class JsonParser : IJsonFileParser
    {
        public T Parse<T>(string filePath) => ParseString<T>(File.ReadAllText(filePath));

        public T ParseString<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
