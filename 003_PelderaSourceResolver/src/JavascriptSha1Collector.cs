using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Peldera.Infra;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Fingerprints .js files by a SHA-1 that ignores whitespace, so reformatting alone keeps the
    /// value stable.
    /// </summary>
    public sealed class JavascriptSha1Collector : FingerprintCollectorBase
    {
        public JavascriptSha1Collector() : base(new ScanFilePattern("*.js"), FingerprintType.SHA1_JAVASCRIPT) { }
        
        protected override async Task<Fingerprint> CollectFingerprintForFileStreamAsync(FileStream fileStream)
        {
            // The whole file is loaded into memory before hashing.
            var fileBytes = await fileStream.ToBytesAsync();

            var fileSha1 = Sha1Utils.CalculateSha1IgnoreWhitespace(RemoveJavascriptComments(fileBytes));
            
            var fingerprint = new Fingerprint
            {
                Value = fileSha1,
                Type = FingerprintType
            };

            return fingerprint;
        }
        
        /// <summary>
        /// Returns the bytes unchanged, so comments still count toward the hash.
        /// </summary>
        IReadOnlyCollection<byte> RemoveJavascriptComments(IReadOnlyCollection<byte> fileBytes)
        {
            return fileBytes;
        }
    }
}
