/*
 * Resolves pip dependencies for a requirements.txt. The pip service produces text tree rows, a
 * shared tree resolver turns them into resolved dependencies, and every package also named in the
 * requirements file is then marked direct. A missing pip installation, a PackageManagerException
 * and any other exception each set a status instead of throwing.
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
    public sealed class PipDependencyResolver : IDependencyResolver
    {
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();

        private const string RequirementsFileName = "requirements.txt";
        private readonly IPipService _pipService;

        public PipDependencyResolver(IPipService pipService)
        {
            _pipService = pipService;
        }

        public DependencyResolutionResult ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptionsBase resolveOptions)
        {
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);

            var fullFilePath = Path.Combine(baseDirectory, relativeFilePath);
            // Starts as PipNotInstalled, so the early return below needs no further assignment.
            var dependencyResolutionResult = new DependencyResolutionResult()
            {
                PackageManagerFile = relativeFilePath,
                DependencyResolverStatus = DependencyResolverStatus.PipNotInstalled
            };

            if (!_pipService.IsInstalled())
            {
                return dependencyResolutionResult;
            }

            try
            {
                // The service is given the requirements file path itself, not its folder.
                IReadOnlyCollection<PipTextTreeRow> textTreeRows = _pipService.ResolveDependencies(fullFilePath);
                // Direct packages are those named in requirements.txt; pip names ignore case, and so
                // does the match.
                var packageNames = RequirementsParser.GetPackageNames(fullFilePath).ToHashSet(StringComparer.OrdinalIgnoreCase);
                var resolvedDependencies = TextTreeDependencyResolver<PipTextTreeRow>.ResolveTreeDependencies(textTreeRows).EmptyIfNull();
                // Flags are only ever set to true here; a package that is not listed keeps
                // whatever IsDirect value the tree resolver gave it. Example: a requirements file
                // naming Flask marks a resolved flask entry direct.
                foreach (var resolvedDependency in resolvedDependencies)
                {
                    if (packageNames.Contains(resolvedDependency.Id.Name))
                    {
                        resolvedDependency.IsDirect = true;
                    }
                }

                dependencyResolutionResult.Dependencies.AddRange(resolvedDependencies);
                dependencyResolutionResult.DependencyResolverStatus = DependencyResolverStatus.Success;
            }
            catch (PackageManagerException e)
            {
                // The exception's own status is reported, so callers see that specific status
                // rather than a plain Failure.
                e.Log(Logger);
                dependencyResolutionResult.DependencyResolverStatus = e.Status;
            }
            catch (Exception e)
            {
                Logger.Error("PipDependencyResolver failed.", e);
                dependencyResolutionResult.DependencyResolverStatus = DependencyResolverStatus.Failure;
            }

            return dependencyResolutionResult;
        }

        /// <summary>
        /// Only files named requirements.txt are requested.
        /// </summary>
        public ScanFilePattern ResolverRequiredFilePatterns => new ScanFilePattern(RequirementsFileName);
    }
}
