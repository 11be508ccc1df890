/*
 * Resolves npm dependencies for one package.json by asking the npm service for a dependency tree
 * and flattening it into unique resolved packages. ResolveDependencies runs TryResolveDependencies
 * with the primary service. When a fallback script path was configured and that attempt ends in
 * Failure, it repeats the attempt with the fallback service. TryResolveDependencies filters the
 * file, checks that npm is installed, makes sure a package-lock.json exists by installing or
 * generating one, then walks the tree. The walk shares one dictionary keyed by dependency id, so
 * each name and version pair is stored once however many paths reach it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.Exceptions;
using MoreLinq.Extensions;

namespace Peldera.SourceResolver
{
    public sealed class NpmDependencyResolver : IDependencyResolver
    {
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();

        private readonly INpmService _npmService;
        /// <summary>
        /// None when the fallback script path is null or whitespace; otherwise it wraps the primary
        /// service together with that script path.
        /// </summary>
        private readonly Maybe<INpmService> _npmPartialResultsFallbackService;

        private const string PackageLockFileName = "package-lock.json";
        private const string PackageJsonFileName = "package.json";
        private const string YarnLockFileName = "yarn.lock";
        private readonly IScanArguments _scanArguments;

        public NpmDependencyResolver(INpmService npmService, IScanArguments scanArguments)
        {
            _scanArguments = scanArguments;
            _npmPartialResultsFallbackService = scanArguments.NpmPartialResultsFallbackScriptPath.IsNullOrWhitespace()
                ? Maybe<INpmService>.None
                : Maybe<INpmService>.Set(new NpmPartialResultFallbackService(npmService, scanArguments.NpmPartialResultsFallbackScriptPath));
            _npmService = npmService;
        }

        /// <summary>
        /// One comma-separated pattern string; lock files can match it, yet ShouldResolveFile skips
        /// every file not named package.json.
        /// </summary>
        public ScanFilePattern ResolverRequiredFilePatterns => new ScanFilePattern($"{PackageJsonFileName}, {PackageLockFileName}");

        public DependencyResolutionResult ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptionsBase resolveOptions)
        {
            DependencyResolutionResult dependencyResolutionResult = TryResolveDependencies(_npmService, baseDirectory, relativeFilePath, resolveOptions);
            // Only a Failure status triggers the fallback; other statuses such as NpmNotInstalled
            // or SkippedFile are returned as they are.
            if (_npmPartialResultsFallbackService.HasValue && dependencyResolutionResult.DependencyResolverStatus == DependencyResolverStatus.Failure)
            {
                Logger.Warning($"Could not resolve {relativeFilePath} in standard way, working with fallback logic");
                dependencyResolutionResult = TryResolveDependencies(_npmPartialResultsFallbackService.Value, baseDirectory, relativeFilePath, resolveOptions);
                // A Success from the fallback is reported as PartialSuccess, so callers can tell
                // the result came from the fallback; any other fallback status passes through
                // unchanged.
                dependencyResolutionResult.DependencyResolverStatus = dependencyResolutionResult.DependencyResolverStatus == DependencyResolverStatus.Success ? DependencyResolverStatus.PartialSuccess : dependencyResolutionResult.DependencyResolverStatus;
            }

            return dependencyResolutionResult;
        }

        private DependencyResolutionResult TryResolveDependencies(INpmService service, string baseDirectory, string relativeFilePath, ResolveOptionsBase resolveOptionsBase)
        {
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

            string packageJsonFileFullPath = Path.Combine(baseDirectory, relativeFilePath);
            var installDependencies = false;
            // Options of any other type, or null, leave installDependencies false, so a missing
            // lock file is generated rather than installed.
            if (resolveOptionsBase is NpmResolveOptionsBase npmResolveOptionsBase)
            {
                installDependencies = npmResolveOptionsBase.InstallDependencies;
            }

            // Starts as NpmNotInstalled, so the early return below needs no extra assignment.
            var dependencyResolutionResult = new DependencyResolutionResult()
            {
                PackageManagerFile = relativeFilePath,
                DependencyResolverStatus = DependencyResolverStatus.NpmNotInstalled
            };

            if (!ShouldResolveFile(packageJsonFileFullPath))
            {
                dependencyResolutionResult.DependencyResolverStatus = DependencyResolverStatus.SkippedFile;
                return dependencyResolutionResult;
            }

            // Installation is checked on the primary service for both attempts, even when the
            // fallback service is the one passed in.
            if (!_npmService.IsInstalled())
            {
                return dependencyResolutionResult;
            }

            try
            {
                // Success is set only after AddRange completes; an exception thrown while
                // resolving leaves the list empty and the status comes from the catch blocks.
                dependencyResolutionResult.Dependencies.AddRange(ResolveFileDependencies(packageJsonFileFullPath, installDependencies, service).EmptyIfNull());
                dependencyResolutionResult.DependencyResolverStatus = DependencyResolverStatus.Success;
            }
            catch (PackageManagerException e)
            {
                // The exception's own status is reported, and it triggers the fallback only when
                // that status is Failure; every other exception maps to Failure.
                e.Log(Logger);
                dependencyResolutionResult.DependencyResolverStatus = e.Status;
            }
            catch (Exception e)
            {
                Logger.Error("NpmDependencyResolver failed.", e);
                dependencyResolutionResult.DependencyResolverStatus = DependencyResolverStatus.Failure;
            }

            return dependencyResolutionResult;
        }

        /// <summary>
        /// Resolves a file only if it is named package.json in any case and either a
        /// package-lock.json sits beside it or no yarn.lock does. Example: a folder with
        /// package.json and yarn.lock is skipped, and adding package-lock.json makes it resolvable
        /// again.
        /// </summary>
        private static bool ShouldResolveFile(string fullFilePath)
        {
            var shouldResolve = Path.GetFileName(fullFilePath).EqualsIgnoreCase(PackageJsonFileName) &&
                                (fullFilePath.DoesFileExistInSameFolder(PackageLockFileName)
                                || !fullFilePath.DoesFileExistInSameFolder(YarnLockFileName));
            if (!shouldResolve)
            {
                Logger.Debug($"NpmService skipped {fullFilePath}");
            }

            return shouldResolve;
        }

        /// <summary>
        /// Ensures a package-lock.json exists before the tree is read: with InstallDependencies set
        /// it runs a full install, otherwise it only generates the lock file; an existing lock file
        /// is used as it is.
        /// </summary>
        private IReadOnlyCollection<ResolvedDependency> ResolveFileDependencies(string packageJsonFileFullPath, bool installDependencies, INpmService npmService)
        {
            string rootFileDirectory = Path.GetDirectoryName(packageJsonFileFullPath);
            if (!packageJsonFileFullPath.DoesFileExistInSameFolder(PackageLockFileName))
            {
                if (installDependencies)
                {
                    npmService.RunInstallCommand(rootFileDirectory);
                }
                else
                {
                    npmService.GeneratePackageLockFile(rootFileDirectory);
                }
            }

            // The tree is read through the primary service, not through the npmService argument.
            return ResolveDependenciesRecursively(rootFileDirectory);
        }

        private IReadOnlyCollection<ResolvedDependency> ResolveDependenciesRecursively(string projectDirectory)
        {
            // Keyed by name and version, so the same package reached through several parents is
            // stored once.
            var resolvedDependencies = new Dictionary<ResolvedDependencyId, ResolvedDependency>();

            // The IgnoreDevDependencies scan argument is passed on to tree generation.
            var packageLockFile = _npmService.GenerateDependencyTree(projectDirectory, _scanArguments.IgnoreDevDependencies);
            // Top-level entries flagged Missing are skipped together with their whole subtree;
            // each remaining top-level entry starts the walk as direct.
            foreach (var (dependencyName, dependency) in packageLockFile.Dependencies.EmptyIfNull().Where(k => !k.Value.Missing))
            {
                ExtractDependenciesRecursive(dependency, dependencyName, resolvedDependencies, true);
            }

            return resolvedDependencies.Values.ToList();
        }

        /// <summary>
        /// Walks depth-first and stores a package only after all its children, so children are
        /// registered before their parent. A package without a version is dropped together with
        /// everything below it.
        /// </summary>
        private static void ExtractDependenciesRecursive(PackageLockDependency dependency, string dependencyName, IDictionary<ResolvedDependencyId, ResolvedDependency> extractedDependencies, bool isDirect)
        {
            if (dependency.Version.IsNullOrWhitespace())
            {
                Logger.Debug($"Dependency without version encountered while parsing dependencies. [name={dependencyName}]", dependency);
                return;
            }

            var resolvedDependency = ResolvedDependencyCreator.CreateNpm(dependencyName, dependency.Version, isDirect, dependency.Dev, dependency.Resolved);

            foreach (var (childDependencyName, childDependency) in dependency.Dependencies.EmptyIfNull())
            {
                // A versionless child is neither linked to its parent nor walked, since a child id
                // needs a version.
                if (childDependency.Version.IsNullOrWhitespace())
                {
                    Logger.Debug($"Dependency without version encountered while parsing dependencies. [name={childDependencyName}]", childDependency);
                    continue;
                }

                resolvedDependency.AddChild(new ResolvedDependencyId(childDependencyName, childDependency.Version));
                ExtractDependenciesRecursive(childDependency, childDependencyName, extractedDependencies, false);
            }

            // A package that is also a top-level dependency stays direct, whichever path reaches it
            // first.
            if (extractedDependencies.TryGetValue(resolvedDependency.Id, out var storedDependency))
            {
                storedDependency.IsDirect |= isDirect;
            }

            // An already stored entry with no children of its own adds nothing more, so it is left
            // as it is.
            if (extractedDependencies.ContainsKey(resolvedDependency.Id) && dependency.Dependencies.EmptyIfNull().None())
            {
                return;
            }

            // A repeated package keeps its first entry and gains only the child ids it lacked; the
            // first dev flag wins.
            if (extractedDependencies.ContainsKey(resolvedDependency.Id))
            {
                MergeExtractedChildren(extractedDependencies[resolvedDependency.Id], resolvedDependency);
            }
            else
            {
                extractedDependencies[resolvedDependency.Id] = resolvedDependency;
            }
        }

        /// <summary>
        /// Appends each child id of the source that the destination lacks, compared with Equals,
        /// and keeps the destination's entries and their order. Example: destination [a@1] and
        /// source [a@1, b@2] give [a@1, b@2].
        /// </summary>
        private static void MergeExtractedChildren(ResolvedDependency dstResolvedDependency, ResolvedDependency srcResolvedDependency)
        {
            IEnumerable<ResolvedDependencyId> dependenciesToAdd = srcResolvedDependency.Children.Where(child => !dstResolvedDependency.Children.Any(existingChild => existingChild.Equals(child)));
            dstResolvedDependency.Children.AddRange(dependenciesToAdd);
        }
    }
}
