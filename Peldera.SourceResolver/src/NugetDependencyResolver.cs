/*
 * Resolves NuGet dependencies for one project file by asking the NuGet service for a lock file in
 * the project's folder. Every Package or Project entry of every target framework is turned into a
 * resolved dependency. All frameworks feed one dictionary keyed by dependency id, so a package
 * listed under several frameworks, or both as a child and as a top-level entry, is combined
 * through AddOrMergeValue.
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
    public sealed class NugetDependencyResolver : IDependencyResolver
    {
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();

        private const string ProjectFilePattern = "*.csproj";

        private readonly INugetService _nugetService;

        public NugetDependencyResolver(INugetService nugetService)
        {
            _nugetService = nugetService;
        }

        public ScanFilePattern ResolverRequiredFilePatterns => new ScanFilePattern(ProjectFilePattern);

        public DependencyResolutionResult ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptionsBase resolveOptions)
        {
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

            var fileFullPath = Path.Combine(baseDirectory, relativeFilePath);
            // Starts as NugetNotInstalled, so the early return below needs no other assignment.
            var dependencyResolutionResult = new DependencyResolutionResult()
            {
                PackageManagerFile = relativeFilePath,
                DependencyResolverStatus = DependencyResolverStatus.NugetNotInstalled
            };
            if (!_nugetService.IsInstalled())
            {
                return dependencyResolutionResult;
            }

            try
            {
                string rootDirectory = Path.GetDirectoryName(fileFullPath);
                var lockFile = _nugetService.ResolveDependencies(rootDirectory);
                // No lock file at all counts as Success with an empty dependency list.
                if (!lockFile.HasValue)
                {
                    dependencyResolutionResult.DependencyResolverStatus = DependencyResolverStatus.Success;
                    return dependencyResolutionResult;
                }

                var projectLockFile = lockFile.Value;
                // Also covers a null lock file value; both cases count as Success with no
                // dependencies.
                if (projectLockFile?.TargetFrameworks == null)
                {
                    Logger.Warning("Lock file contains no target frameworks. probably no project contains no dependencies");
                    dependencyResolutionResult.DependencyResolverStatus = DependencyResolverStatus.Success;
                    return dependencyResolutionResult;
                }

                var allDependencies = new Dictionary<ResolvedDependencyId, ResolvedDependency>();
                projectLockFile.TargetFrameworks.ForEach(targetFramework =>
                {
                    // Entries of any type other than Package or Project are skipped.
                    targetFramework.Value.Where(k => IsSupportedDependencyType(k.Value.Type)).ForEach(dependency => { CreateResolvedDependencies(allDependencies, dependency.Key, dependency.Value); });
                });

                dependencyResolutionResult.Dependencies.AddRange(allDependencies.Values.EmptyIfNull());

                dependencyResolutionResult.DependencyResolverStatus = DependencyResolverStatus.Success;
            }
            catch (PackageManagerException e)
            {
                e.Log(Logger);
                dependencyResolutionResult.DependencyResolverStatus = e.Status;
            }
            catch (Exception e)
            {
                // Any exception other than PackageManagerException reports Failure with an empty
                // dependency list, since dependencies are added only after every framework has
                // been processed.
                Logger.Error("NugetDependencyResolver failed.", e);
                dependencyResolutionResult.DependencyResolverStatus = DependencyResolverStatus.Failure;
            }

            return dependencyResolutionResult;
        }

        private static bool IsSupportedDependencyType(NugetDependencyType dependencyType)
        {
            return dependencyType == NugetDependencyType.Package || dependencyType == NugetDependencyType.Project;
        }

        private static void CreateResolvedDependencies(Dictionary<ResolvedDependencyId, ResolvedDependency> allResolvedDependencies, string dependencyName, ProjectLockFileDependency lockFileDependency)
        {
            // The third argument is true only for Package entries; Project entries and every child
            // entry get false.
            var resolvedDependency = ResolvedDependencyCreator.CreateNuget(dependencyName, lockFileDependency.Version, lockFileDependency.Type == NugetDependencyType.Package);

            // Each child is linked to its parent by id and also stored on its own, using the
            // version string that the parent's entry lists for it; the child's own children are
            // not expanded here.
            lockFileDependency.Dependencies.EmptyIfNull().ForEach(k =>
            {
                var childResolvedDependency = ResolvedDependencyCreator.CreateNuget(k.Key, k.Value, false);

                resolvedDependency.AddChild(childResolvedDependency.Id);
                allResolvedDependencies.AddOrMergeValue(childResolvedDependency);
            });

            // The parent is stored after its children.
            allResolvedDependencies.AddOrMergeValue(resolvedDependency);
        }
    }
}
