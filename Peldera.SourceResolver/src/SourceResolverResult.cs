using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// What a scan of a folder found: each analyzed file with its fingerprints, and the
    /// resolution result of each manifest, whose PackageManagerFile is relative to the scan path.
    /// </summary>
    public sealed class SourceResolverResult
    {
        public IReadOnlyCollection<FileMetadata> Files { get; set; }

        public IReadOnlyCollection<DependencyResolutionResult> DependencyResolutionResults { get; set; }
    }
}
