using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// One analyzed file: its path relative to the scan folder, its size and its fingerprints.
    /// </summary>
    public sealed class FileMetadata
    {
        public FileMetadata(string relativePath, long size, IReadOnlyCollection<Fingerprint> fingerprints)
        {
            RelativePath = relativePath;
            Size = size;
            Fingerprints = fingerprints;
        }

        public string RelativePath { get; }

        public long Size { get; }

        public IReadOnlyCollection<Fingerprint> Fingerprints { get; }
    }
}
