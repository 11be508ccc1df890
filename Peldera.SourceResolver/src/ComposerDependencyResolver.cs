/*
 * Resolves Composer dependencies for one manifest by running three IComposerService queries on its
 * directory: a dependency tree, a list of all packages and a list of production packages. The tree
 * supplies the shape and the full list supplies each package's version. A package missing from the
 * production list is marked as a dev dependency. Results are merged in a dictionary keyed by
 * package id, so a package reached by several paths appears once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.Exceptions;

namespace Peldera.SourceResolver
{
    public sealed class ComposerDependencyResolver : IDependencyResolver
    {
        private readonly IComposerService _composerService;
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();
        private const string ComposerJsonFileName = "composer.json";
        private const string ComposerLockFileName = "composer.lock";

        public ComposerDependencyResolver(IComposerService composerService)
        {
            _composerService = composerService;
        }

        public DependencyResolutionResult ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptionsBase resolveOptions)
        {
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);
            var filePath = Path.Combine(baseDirectory, relativeFilePath);
            // The initial ComposerNotInstalled status is what the early return reports; success or
            // a caught exception overwrites it.
            var result = new DependencyResolutionResult { PackageManagerFile = relativeFilePath, DependencyResolverStatus = DependencyResolverStatus.ComposerNotInstalled };
            if (!_composerService.IsInstalled()) return result;

            try
            {
                result.Dependencies.AddRange(ResolveFileDependencies(filePath));
                result.DependencyResolverStatus = DependencyResolverStatus.Success;
            }
            catch (PackageManagerException e)
            {
                e.Log(Logger);
                result.DependencyResolverStatus = e.Status;
            }
            catch (Exception ex)
            {
                Logger.Error("ComposerDependencyResolver failed.", ex);
                result.DependencyResolverStatus = DependencyResolverStatus.ResolveFailed;
            }
            return result;
        }

        public ScanFilePattern ResolverRequiredFilePatterns => new ScanFilePattern($"{ComposerJsonFileName}, {ComposerLockFileName}");

        private IReadOnlyCollection<ResolvedDependency> ResolveFileDependencies(string composerJsonFileFullPath)
        {
            return ResolveDependenciesRecursively(Path.GetDirectoryName(composerJsonFileFullPath));
        }

        private IReadOnlyCollection<ResolvedDependency> ResolveDependenciesRecursively(string projectDirectory)
        {
            // Keyed by ResolvedDependencyId, which is built from name and version, so the same
            // package found under several parents collapses to one entry.
            var extractedDependencies = new Dictionary<ResolvedDependencyId, ResolvedDependency>();
            var composerTree = _composerService.GenerateDependencyTree(projectDirectory);
            var composerAllList = _composerService.GenerateAllDependencyList(projectDirectory);
            var composerProdList = _composerService.GenerateProductionDependencyList(projectDirectory);

            // Only top-level tree entries start with isDirect true; every recursive call passes
            // false.
            foreach (var dependency in composerTree.Dependencies)
                ExtractDependenciesRecursive(dependency, extractedDependencies, composerAllList, composerProdList, true);

            return extractedDependencies.Values.ToList();
        }

        private static void ExtractDependenciesRecursive(ComposerDependency dependency, Dictionary<ResolvedDependencyId, ResolvedDependency> extractedDependencies,
            ComposerListResult composerAllList, ComposerListResult composerProdList, bool isDirect)
        {
            // First throws when a tree package is missing from the full list; the exception
            // reaches ResolveDependencies, and the file ends as ResolveFailed.
            var packageInFullList = composerAllList.Dependencies.First(k => k.Name == dependency.Name);
            // Example: a package named in the production list gives isDevDependency false; one
            // listed only in the full list gives true.
            var isDevDependency = composerProdList.Dependencies.FirstOrDefault(k => k.Name == dependency.Name) == null;
            var resolvedDependency = ResolvedDependencyCreator.CreateComposer(dependency.Name, packageInFullList.Version, isDirect, isDevDependency);

            foreach (var childDependency in dependency.Dependencies)
            {
                // Children absent from the full list are skipped entirely: no child link and no
                // recursion, so their subtrees are not extracted.
                var childPackageInFullList = composerAllList.Dependencies.FirstOrDefault(k => k.Name == childDependency.Name);
                if (childPackageInFullList != null)
                {
                    resolvedDependency.AddChild(new ResolvedDependencyId(childDependency.Name, childPackageInFullList.Version));
                    // Children are stored before their parent, because the parent is written only
                    // at the end of this call.
                    ExtractDependenciesRecursive(childDependency, extractedDependencies, composerAllList,
                        composerProdList, false);
                }
            }
            // A package that is also a top-level dependency stays direct, whichever path reaches it
            // first.
            if (extractedDependencies.TryGetValue(resolvedDependency.Id, out var storedDependency))
            {
                // The |= writes the merged flag back into the stored entry, and the assignment
                // copies it onto the new object that may replace that entry.
                resolvedDependency.IsDirect = storedDependency.IsDirect |= isDirect;
            }

            // A leaf already stored is kept as it is; an entry with children is written again with
            // its own child list.
            if (extractedDependencies.ContainsKey(resolvedDependency.Id) && dependency.Dependencies.None()) return;
            extractedDependencies[resolvedDependency.Id] = resolvedDependency;
        }
    }
}
