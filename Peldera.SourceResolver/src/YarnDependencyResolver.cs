/*
 * Resolves a Yarn project for one file path by combining the base directory and relative path.
 * Resolution proceeds only when the file is named yarn.lock (case-insensitive) and a package.json
 * sits in the same folder. Otherwise it returns a NotFound result with no dependencies. When both
 * files are present, it passes the lock file's directory to the injected provider and wraps the
 * records in a Resolved result. Either way, the result records the full lock file path.
 */
using System.IO;
using Peldera.Infra;

namespace Peldera.SourceResolver {
    public sealed class YarnDependencyResolver : IDependencyResolver {
        private readonly IYarnDependenciesProvider _yarnDependenciesProvider;
        private const string YarnLockFileName = "yarn.lock";
        private const string PackageJsonFileName = "package.json";

        public YarnDependencyResolver(
            IYarnDependenciesProvider yarnDependenciesProvider) {
            _yarnDependenciesProvider = yarnDependenciesProvider;
        }

        public ScanFilePattern ResolverRequiredFilePatterns {
            // A new pattern is built on each read, naming both required files in one
            // comma-separated string.
            get { return new ScanFilePattern($"{PackageJsonFileName}, {YarnLockFileName}"); }
        }

        public DependencyResolutionResult ResolveDependencies(
            string baseDirectory,
            string relativeFilePath,
            ResolveOptionsBase resolveOptions) {
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

            var fullFilePath = Path.Combine(baseDirectory, relativeFilePath);
            return ResolveFileDependencies(fullFilePath);
        }

        private static bool ShouldResolveFile(string fullFilePath) {
            var isYarnLockFile = Path.GetFileName(fullFilePath).EqualsIgnoreCase(YarnLockFileName);
            var packageJsonExists = FileFolderUtils.DoesFileExistInSameFolder(fullFilePath, PackageJsonFileName);

            // Both conditions are needed because the provider reads the two files from the same
            // directory.
            return isYarnLockFile && packageJsonExists;
        }

        private DependencyResolutionResult ResolveFileDependencies(string yarnLockFileFullPath) {
            if (!ShouldResolveFile(yarnLockFileFullPath)) {
                return new DependencyResolutionResult(null) {
                    PackageManagerFile = yarnLockFileFullPath,
                    DependencyResolverStatus = DependencyResolverStatus.NotFound
                };
            }

            // The provider takes the directory, not the lock file path, and rebuilds both file
            // paths itself.
            var dirPath = Path.GetDirectoryName(yarnLockFileFullPath);
            return new DependencyResolutionResult(_yarnDependenciesProvider.GetDependencies(dirPath)) {
                PackageManagerFile = yarnLockFileFullPath,
                DependencyResolverStatus = DependencyResolverStatus.Resolved
            };
        }
    }
}
