/*
 * Shared base for fingerprint collectors. It keeps the file pattern that decides which paths a
 * collector handles and opens each file for reading before passing the stream to the subclass's
 * hashing step.
 */
using System.IO;
using System.Threading.Tasks;
using Peldera.Infra;

namespace Peldera.SourceResolver
{
    public abstract class FingerprintCollectorBase : IFingerprintCollector
    {
        protected abstract Task<Fingerprint> CollectFingerprintForFileStreamAsync(FileStream fileStream);

        readonly ScanFilePattern _collectionPattern;

        public FingerprintType FingerprintType { get; }
        
        protected FingerprintCollectorBase(ScanFilePattern collectionPattern, FingerprintType fingerprintType)
        {
            FingerprintType = fingerprintType;
            _collectionPattern = collectionPattern;
        }
        
        public async Task<Fingerprint> CollectFileFingerprintAsync(string filePath)
        {
            Ensure.NotNullOrWhitespace(nameof(filePath), filePath);
            Ensure.FileExists(filePath);
            
            using (var fileStream = File.OpenRead(filePath))
            {
                // The await stays inside the using block so the stream remains open until the
                // subclass finishes. Returning the task without awaiting it would dispose the
                // stream too early.
                return await CollectFingerprintForFileStreamAsync(fileStream);
            }
        }

        public bool ShouldCollectFingerprints(string filePath)
        {
            Ensure.NotNullOrWhitespace(nameof(filePath), filePath);
            return _collectionPattern.IsMatchingAnyPattern(filePath);
        }
    }
}
