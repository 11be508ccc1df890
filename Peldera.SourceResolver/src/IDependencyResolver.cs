/*
 * Contract for a resolver that resolves dependencies for one file, and exposes the file pattern it
 * requires.
 */
namespace Peldera.SourceResolver {
    public interface IDependencyResolver {
        DependencyResolutionResult ResolveDependencies(
            string baseDirectory, string relativeFilePath, ResolveOptionsBase resolveOptions);

        ScanFilePattern ResolverRequiredFilePatterns { get; }
    }
}
