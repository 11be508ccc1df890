using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Peldera.Infra;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Fingerprints .js files by a SHA-1 that ignores comments and whitespace, so reformatting alone
    /// keeps the value stable.
    /// </summary>
    public sealed class JavascriptSha1Collector : FingerprintCollectorBase
    {
        public JavascriptSha1Collector() : base(new ScanFilePattern("*.js"), FingerprintType.SHA1_JAVASCRIPT) { }
        
        protected override async Task<Fingerprint> CollectFingerprintForFileStreamAsync(FileStream fileStream)
        {
            // The whole file is loaded into memory before hashing.
            var fileBytes = await fileStream.ToBytesAsync();

            return new Fingerprint
            {
                Value = Sha1Utils.CalculateSha1IgnoreWhitespace(RemoveJavascriptComments(fileBytes)),
                Type = FingerprintType
            };
        }
        
        // A string literal is matched first and put back as it is; a comment is matched only outside one.
        static readonly Regex StringOrComment = new Regex(@"(""(?:\\.|[^""\\])*""|'(?:\\.|[^'\\])*'|`(?:\\.|[^`\\])*`)|//[^\r\n]*|/\*.*?\*/", RegexOptions.Singleline);

        /// <summary>
        /// Drops // and /* */ comments outside string literals; every other byte stays as it is.
        /// </summary>
        IReadOnlyCollection<byte> RemoveJavascriptComments(IReadOnlyCollection<byte> fileBytes)
        {
            var text = Encoding.Latin1.GetString(fileBytes.ToArray());
            return Encoding.Latin1.GetBytes(StringOrComment.Replace(text, "$1"));
        }
    }
}
