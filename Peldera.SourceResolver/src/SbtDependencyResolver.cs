/*
 * Resolves sbt dependencies for a build.sbt. The sbt service returns a set of ivy reports, each
 * report is turned into a flat list of dependencies linked by child ids, and all the lists are
 * merged into one result by id. A failure on a single report is logged and downgrades the status
 * to PartialSuccess while the other reports still count. A failure of the service call itself
 * yields Failure or the exception's own status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.Exceptions;
using MoreLinq;

namespace Peldera.SourceResolver
{
    public sealed class SbtDependencyResolver : IDependencyResolver
    {
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();

        private readonly ISbtService _sbtService;

        private const string BuildSbt = "build.sbt";

        public SbtDependencyResolver(ISbtService sbtService)
        {
            _sbtService = sbtService;
        }

        public ScanFilePattern ResolverRequiredFilePatterns => new ScanFilePattern(BuildSbt);

        public DependencyResolutionResult ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptionsBase resolveOptions)
        {
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

            var fileFullPath = Path.Combine(baseDirectory, relativeFilePath);

            var dependencyResolutionResult = new DependencyResolutionResult()
            {
                PackageManagerFile = relativeFilePath,
                DependencyResolverStatus = DependencyResolverStatus.SbtNotInstalled
            };

            // Installation is checked against the folder that holds build.sbt.
            if (!_sbtService.IsInstalled(new FileInfo(fileFullPath).DirectoryName))
            {
                return dependencyResolutionResult;
            }

            try
            {
                IReadOnlyCollection<IvyReport> ivyReports = _sbtService.ResolveDependencies(fileFullPath);
                var ivyReportTrees = new List<IReadOnlyCollection<ResolvedDependency>>();
                // Stays Success unless a report fails; an empty report list gives Success with no
                // dependencies, and if every report fails the status is still PartialSuccess with
                // an empty list.
                DependencyResolverStatus dependencyResolverStatus = DependencyResolverStatus.Success;
                foreach (var ivyReport in ivyReports)
                {
                    try
                    {
                        IReadOnlyCollection<SbtResolvedDependency> sbtDependencies = ivyReport.ToResolvedDependenciesTree();
                        ivyReportTrees.Add(BuildTree(sbtDependencies));
                    }
                    catch (Exception e)
                    {
                        Logger.Error("SbtDependencyResolver failed while trying to resolve an ivyReport.", e, new {ivyReport});
                        dependencyResolverStatus = DependencyResolverStatus.PartialSuccess;
                        Console.WriteLine(e);
                    }
                }

                // A fresh result replaces the prefilled one, carrying the merged dependencies and
                // the accumulated status.
                return new DependencyResolutionResult(MergeDependencies(ivyReportTrees)) { PackageManagerFile = relativeFilePath, DependencyResolverStatus = dependencyResolverStatus };
            }
            catch (PackageManagerException e)
            {
                e.Log(Logger);
                dependencyResolutionResult.DependencyResolverStatus = e.Status;
            }
            catch (Exception e)
            {
                Logger.Error("SbtDependencyResolver failed.", e);
                dependencyResolutionResult.DependencyResolverStatus = DependencyResolverStatus.Failure;
            }

            return dependencyResolutionResult;
        }

        /// <summary>
        /// Links the list in place: each dependency is added as a child of every entry whose id
        /// matches one of its parent ids. Example: with A having no parents and B having parents
        /// [A], A ends up with child B. Parent ids with no matching entry are ignored, and each
        /// parent lookup scans the whole list.
        /// </summary>
        private static IReadOnlyCollection<ResolvedDependency> BuildTree(IReadOnlyCollection<SbtResolvedDependency> sbtDependencies)
        {
            foreach (SbtResolvedDependency sbtResolvedDependency in sbtDependencies)
            {
                foreach (ResolvedDependencyId resolvedDependencyParentId in sbtResolvedDependency.Parents)
                {
                    sbtDependencies.Where(k => k.ResolvedDependency.Id.Equals(resolvedDependencyParentId)).ForEach(k => { k.ResolvedDependency.AddChild(sbtResolvedDependency.ResolvedDependency.Id); });
                }
            }

            return sbtDependencies.Select(k => k.ResolvedDependency).ToArray();
        }

        private static IReadOnlyCollection<ResolvedDependency> MergeDependencies(List<IReadOnlyCollection<ResolvedDependency>> allDependencies)
        {
            if (allDependencies.None())
            {
                return new List<ResolvedDependency>();
            }

            // ToDictionary throws on a repeated id within the first list, and the outer catch then
            // reports Failure; later lists are folded in with AddOrMergeValue keyed by id.
            var firstList = allDependencies.First().ToDictionary(k => k.Id, k => k);
            allDependencies.Skip(1).SelectMany(k => k).ForEach(k => { firstList.AddOrMergeValue(k); });

            return firstList.Values.ToArray();
        }
    }
}
