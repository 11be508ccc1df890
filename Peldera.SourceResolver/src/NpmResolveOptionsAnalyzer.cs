using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Builds per-file npm options, deciding for each package.json whether to run a full install.
    /// </summary>
    public sealed class NpmResolveOptionsAnalyzer : IResolveOptionsAnalyzer
    {
        private const string PackageJsonFileName = "package.json";

        private readonly INpmService _npmService;

        public NpmResolveOptionsAnalyzer(INpmService npmService)
        {
            _npmService = npmService;
        }

        public DependencyResolutionConfiguration GenerateResolveOptions(IReadOnlyCollection<string> relativeFilePaths, string baseDirectory, ScanArguments clientScanArguments)
        {
            var resolveConfiguration = new DependencyResolutionConfiguration();
            // Case-insensitive file name match, so "mypackage.json" does not match. Shorter paths
            // come first, so parent folders are configured before nested ones.
            foreach (string relativeFilePath in relativeFilePaths.Where(k => Path.GetFileName(k).ToLower().Equals(PackageJsonFileName)).OrderBy(k => k.Length))
            {
                var directoryName = Path.Combine(baseDirectory, Path.GetDirectoryName(relativeFilePath));
                // A full install is chosen when the folder's package-lock config value is false,
                // since then npm cannot generate the lock file on its own.
                var installDependencies = !_npmService.GetPackageLockConfigValue(directoryName);

                // Add throws on a duplicate path, so each relative path must appear only once in
                // the input.
                resolveConfiguration.FileResolveConfigurations.Add(relativeFilePath, new ResolvingConfiguration()
                {
                    ResolveOptionsBase = new NpmResolveOptionsBase(installDependencies)
                });
            }

            return resolveConfiguration;
        }
    }
}
