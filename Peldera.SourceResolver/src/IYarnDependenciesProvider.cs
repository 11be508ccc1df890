/*
 * Contract that yields resolved dependencies for a directory path.
 */
namespace Peldera.SourceResolver {
    using System.Collections.Generic;

    public interface IYarnDependenciesProvider {
        IEnumerable<ResolvedDependency> GetDependencies(string dirPath);
    }
}
