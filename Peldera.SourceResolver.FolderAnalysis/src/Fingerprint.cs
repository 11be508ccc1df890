/*
 * Hash value and kind for a file; the kind serializes to JSON as its name, e.g. "SHA1".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Peldera.SourceResolver
{
    public sealed class Fingerprint
    {
        public string Value { get; set; }

        public FingerprintType Type { get; set; }
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum FingerprintType
    {
        SHA1,
        SHA1_JAVASCRIPT
    }
}
