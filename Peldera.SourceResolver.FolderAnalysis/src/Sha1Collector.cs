/*
 * Fingerprints a file by the SHA-1 of its raw stream contents, using a "*" pattern.
 */
using System.IO;
using System.Threading.Tasks;

namespace Peldera.SourceResolver
{
    public sealed class Sha1Collector : FingerprintCollectorBase
    {
        public Sha1Collector() : base(new ScanFilePattern("*"), FingerprintType.SHA1) { }
        
        protected override async Task<Fingerprint> CollectFingerprintForFileStreamAsync(FileStream fileStream)
        {
            // The hash is computed synchronously, and Task.FromResult only wraps the finished
            // value.
            return await Task.FromResult(new Fingerprint { Value = Sha1Utils.CalculateSha1(fileStream), Type = FingerprintType });
        }
    }
}
