/*
 * Contract for resolving dependencies across many relative file paths in one call, yielding one
 * result collection, plus the combined pattern of resolver-required files.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver {
    public interface IDependencyResolvingService {
        IReadOnlyCollection<DependencyResolutionResult> ResolveDependenciesForFiles(
            IReadOnlyCollection<string> relativeFilePaths, string baseDirectory, ScanArguments clientScanArguments);

        ScanFilePattern AllResolverRequiredFilesPattern { get; }
    }
}
