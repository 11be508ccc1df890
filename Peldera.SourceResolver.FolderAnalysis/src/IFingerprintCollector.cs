/*
 * Contract for one kind of fingerprint: a path filter plus an asynchronous collector for matching
 * files.
 */
using System.Threading.Tasks;

namespace Peldera.SourceResolver
{
    public interface IFingerprintCollector
    {
        FingerprintType FingerprintType { get; }
        
        Task<Fingerprint> CollectFileFingerprintAsync(string filePath);
        bool ShouldCollectFingerprints(string filePath);
    }
}
