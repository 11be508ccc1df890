using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// SHA1 digests as lowercase hex strings.
    /// </summary>
    public static class Sha1Utils
    {
        public static string CalculateSha1(Stream stream)
        {
            using (var sha1 = SHA1.Create())
            {
                return ToHex(sha1.ComputeHash(stream));
            }
        }

        /// <summary>
        /// Digest of the bytes left after dropping spaces, tabs, line breaks, vertical tabs and form feeds.
        /// </summary>
        public static string CalculateSha1IgnoreWhitespace(IReadOnlyCollection<byte> bytes)
        {
            var kept = bytes.Where(b => b != ' ' && b != '\t' && b != '\r' && b != '\n' && b != '\v' && b != '\f').ToArray();
            using (var sha1 = SHA1.Create())
            {
                return ToHex(sha1.ComputeHash(kept));
            }
        }

        static string ToHex(byte[] hash) => string.Concat(hash.Select(b => b.ToString("x2")));
    }
}
