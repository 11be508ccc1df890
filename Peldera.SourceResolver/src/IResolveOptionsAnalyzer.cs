/*
 * Contract that derives a resolution configuration from relative file paths, a base directory and
 * client scan arguments.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver {
    public interface IResolveOptionsAnalyzer {
        DependencyResolutionConfiguration GenerateResolveOptions(
            IReadOnlyCollection<string> relativeFilePaths,
            string baseDirectory,
            ScanArguments clientScanArguments);
    }
}
