using Peldera.Infra;

namespace Peldera.SourceResolver
{
    public interface INugetService
    {
        bool IsInstalled();

        /// <summary>
        /// Restores the project in the directory and reads its lock data; None when restore wrote none.
        /// </summary>
        Maybe<ProjectLockFile> ResolveDependencies(string projectDirectory);
    }
}
