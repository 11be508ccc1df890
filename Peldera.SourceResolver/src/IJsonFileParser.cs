/*
 * Deserializes JSON from a file path or from a string.
 */
namespace Peldera.SourceResolver
{
    public interface IJsonFileParser
    {
        T Parse<T>(string filePath);

        T ParseString<T>(string json);
    }
}
