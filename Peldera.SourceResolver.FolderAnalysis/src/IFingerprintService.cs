/*
 * Contract for collecting every applicable fingerprint of a single file.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peldera.SourceResolver
{
    public interface IFingerprintService
    {
        Task<IReadOnlyCollection<Fingerprint>> CollectFingerprintsAsync(string fullPath);
    }
}
