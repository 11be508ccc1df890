/*
 * Contract for turning a set of relative file paths under a base directory and client scan
 * arguments into a resolution configuration, and for reporting the combined pattern of files its
 * resolvers need.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver {
    public interface IDependencyResolutionManager {
        DependencyResolutionConfiguration GenerateDependencyResolutionConfiguration(
            IReadOnlyCollection<string> relativeFilePaths,
            string baseDirectory,
            ScanArguments clientScanArguments);

        ScanFilePattern GetAllResolverRequiredFilesPattern();
    }
}
