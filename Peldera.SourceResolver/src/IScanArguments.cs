/*
 * Read-only scan options: local resolution, exclude patterns, Gradle wrapper replacement, npm
 * fallback script and dev dependencies.
 */
namespace Peldera.SourceResolver
{
    public interface IScanArguments
    {
        bool ShouldResolveDependenciesLocally { get; }

        ScanFilePattern ExcludePatterns { get; }

        bool ShouldReplaceGradleWrapperFiles { get; }

        string NpmPartialResultsFallbackScriptPath { get; }

        bool IgnoreDevDependencies { get; }
    }
}
