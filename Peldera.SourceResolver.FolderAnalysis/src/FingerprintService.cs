/*
 * Gathers the fingerprints for one file by asking each registered collector in turn whether its
 * pattern matches the path, and awaiting its result if so. Collectors run one after another, so
 * the list keeps the collection's enumeration order and holds one entry per matching collector. A
 * file that no collector matches yields an empty list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;

namespace Peldera.SourceResolver
{
    public sealed class FingerprintService : IFingerprintService
    {
        static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();

        readonly IReadOnlyCollection<IFingerprintCollector> _fingerprintCollectors;

        public FingerprintService(IReadOnlyCollection<IFingerprintCollector> fingerprintCollectors)
        {
            _fingerprintCollectors = fingerprintCollectors;
        }
        
        public async Task<IReadOnlyCollection<Fingerprint>> CollectFingerprintsAsync(string fullPath)
        {
            Ensure.NotNullOrWhitespace(nameof(fullPath), fullPath);
            Ensure.FileExists(fullPath);
            
            Logger.Debug($"Collecting fingerprints for \"{fullPath}\"", new { fullPath });
            
            var fingerprints = new List<Fingerprint>();

            foreach (var fingerprintCollector in _fingerprintCollectors)
            {
                if (fingerprintCollector.ShouldCollectFingerprints(fullPath))
                {
                    Logger.Debug($"Collecting fingerprints of type {fingerprintCollector.FingerprintType}", new { fullPath, fingerprintCollector.FingerprintType });
                    
                    // If a collector throws, the exception propagates out of this method and the
                    // fingerprints already gathered for the file are lost.
                    fingerprints.Add(await fingerprintCollector.CollectFileFingerprintAsync(fullPath));
                }
            }
            
            return fingerprints;
        }
    }
}
