using System;
using System.Collections.Generic;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Implementation of an <see cref="IDependencyResolvingService"/> which provides calls to work with all
    /// existing <see cref="IDependencyResolver"/>.
    /// </summary>
    public sealed class DependencyResolvingService : IDependencyResolvingService
    {
        private readonly IDependencyResolutionManager _dependencyResolutionManager;
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();

        public DependencyResolvingService(IDependencyResolutionManager dependencyResolutionManager)
        {
            _dependencyResolutionManager = dependencyResolutionManager;
            // The combined pattern is computed once at construction, so resolvers are fixed from
            // then on.
            AllResolverRequiredFilesPattern = dependencyResolutionManager.GetAllResolverRequiredFilesPattern();
        }

        public ScanFilePattern AllResolverRequiredFilesPattern { get; }

        /// <summary>
        /// For each <paramref name="relativeFilePaths"/> looks for an <see cref="IDependencyResolver"/> and calls ResolveDependencies
        /// on this one.
        /// </summary>
        /// <param name="relativeFilePaths">A list of file paths matching the <see cref="AllResolverRequiredFilesPattern"/>.</param>
        /// <param name="baseDirectory">Root directory of the project.</param>
        /// <param name="clientScanArguments">Optional. If you supply resolve failure files which contain errors during resolving you should
        /// provide your <see cref="ScanArguments"/> here. Otherwise the default ones are used.</param>
        /// <returns>List of separated results for each given input file.</returns>
        public IReadOnlyCollection<DependencyResolutionResult> ResolveDependenciesForFiles(IReadOnlyCollection<string> relativeFilePaths, string baseDirectory, ScanArguments clientScanArguments)
        {
            Ensure.NotNull(nameof(relativeFilePaths), relativeFilePaths);
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.DirectoryExists(baseDirectory);

            var results = new List<DependencyResolutionResult>();

            try
            {
                // Only files in the merged configuration are resolved. Ignored files and files
                // with no resolver get no result at all.
                var resolvingConfiguration = _dependencyResolutionManager.GenerateDependencyResolutionConfiguration(relativeFilePaths, baseDirectory, clientScanArguments);

                foreach (var (relativeFilePath, fileResolveConfiguration) in resolvingConfiguration.FileResolveConfigurations)
                {
                    // Excluded files still get a result, with ExcludedPatternMatch status and no
                    // resolver call.
                    if (clientScanArguments?.ExcludePatterns != null && clientScanArguments.ExcludePatterns.IsMatchingAnyPattern(relativeFilePath))
                    {
                        results.Add(new DependencyResolutionResult { DependencyResolverStatus = DependencyResolverStatus.ExcludedPatternMatch, PackageManagerFile = relativeFilePath });
                    }
                    else
                    {
                        try
                        {
                            // DependencyResolver can be null when an analyzer entry got no default
                            // resolver; the exception that follows is caught below.
                            var result = fileResolveConfiguration.DependencyResolver.ResolveDependencies(baseDirectory, relativeFilePath, fileResolveConfiguration.ResolveOptionsBase);

                            // A success or unknown status with zero dependencies is logged as an
                            // error, yet the result is still returned.
                            if ((result.DependencyResolverStatus == DependencyResolverStatus.Success || result.DependencyResolverStatus == DependencyResolverStatus.Unknown)
                                && result.Dependencies.Count == 0)
                            {
                                Logger.Error("Resolving a manifest file produced 0 dependencies [path=" + relativeFilePath + "]", null, result);
                            }

                            Logger.Info($"Resolved {result.Dependencies.Count} dependencies for file {relativeFilePath}. [Status={result.DependencyResolverStatus}]");
                            results.Add(result);
                        }
                        catch (Exception ex)
                        {
                            // A resolver that throws is logged and gets no entry, so there can be
                            // fewer results than configured files.
                            Logger.Error("ResolveDependenciesForFiles Failed for ResolveDependencies on " + relativeFilePath, ex);
                        }
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                Logger.Error("ResolveDependenciesForFiles Failed " + baseDirectory, ex);
                // Errors outside the per-file loop, such as failures while building the
                // configuration, are logged and rethrown.
                throw;
            }
        }
    }
}
