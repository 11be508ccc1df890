using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Peldera.Infra;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Fingerprints the files of a folder and resolves the dependencies of the manifests among them.
    /// </summary>
    public sealed class SourceResolver : ISourceResolver
    {
        /// <summary>
        /// Folders that are never analyzed: version control data and installed packages.
        /// </summary>
        private const string ConstExcludePatterns = "**/.git/**, **/node_modules/**";

        private readonly IFolderAnalyzer _folderAnalyzer;
        private readonly IDependencyResolvingService _dependencyResolvingService;
        private readonly IDependencyResolutionManager _dependencyResolutionManager;

        public SourceResolver(IFolderAnalyzer folderAnalyzer, IDependencyResolvingService dependencyResolvingService,
            IDependencyResolutionManager dependencyResolutionManager)
        {
            _folderAnalyzer = folderAnalyzer;
            _dependencyResolvingService = dependencyResolvingService;
            _dependencyResolutionManager = dependencyResolutionManager;
        }

        public async Task<SourceResolverResult> ScanProjectAsync(string scanPath, ScanArguments scanArguments)
        {
            Ensure.NotNullOrWhitespace(nameof(scanPath), scanPath);
            Ensure.NotNull(nameof(scanArguments), scanArguments);

            var files = await _folderAnalyzer.AnalyzeFolderAsync(scanPath, new FolderAnalyzerParameters
            {
                ExcludePattern = new ScanFilePattern(ConstExcludePatterns),
                UserExcludePattern = scanArguments.ExcludePatterns ?? new ScanFilePattern()
            });

            var requiredFilesPattern = _dependencyResolutionManager.GetAllResolverRequiredFilesPattern();
            var relativeFilePaths = files.Select(f => f.RelativePath).OrderBy(p => p).ToList();

            // The resolve option analyzers also read files that no resolver takes, such as
            // settings.gradle. Without local resolution the manifests are only named, so that
            // they are uploaded.
            var results = scanArguments.ShouldResolveDependenciesLocally
                ? _dependencyResolvingService.ResolveDependenciesForFiles(relativeFilePaths, scanPath, scanArguments)
                : relativeFilePaths.Where(requiredFilesPattern.IsMatchingAnyPattern).Select(f => new DependencyResolutionResult { PackageManagerFile = f }).ToList();
            foreach (var result in results)
            {
                result.PackageManagerFile = Path.GetRelativePath(scanPath, Path.Combine(scanPath, result.PackageManagerFile));
            }

            return new SourceResolverResult { Files = files, DependencyResolutionResults = results };
        }
    }
}
