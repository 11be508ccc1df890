/*
 * Resolves Maven dependencies for one pom.xml by asking IMavenService for the dependency rows of
 * the pom's directory. TextTreeDependencyResolver then converts these rows into resolved
 * dependencies. The status reports one of four outcomes: MavenNotInstalled when Maven is absent,
 * Success, the status carried by a PackageManagerException, or ResolveFailed for other exceptions.
 */
using System;
using System.IO;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.Infra;
using Peldera.SourceResolver.Exceptions;

namespace Peldera.SourceResolver
{
    public sealed class MavenDependencyResolver : IDependencyResolver
    {
        private const string PomXml = "pom.xml";
        private readonly IMavenService _mavenService;
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();

        public MavenDependencyResolver(IMavenService mavenService)
        {
            _mavenService = mavenService;
        }

        public ScanFilePattern ResolverRequiredFilePatterns => new ScanFilePattern(PomXml);

        public DependencyResolutionResult ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptionsBase resolveOptions)
        {
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);
            var filePath = Path.Combine(baseDirectory, relativeFilePath);
            // MavenNotInstalled is set first so the early return needs no extra assignment;
            // success or a caught exception overwrites it.
            var result = new DependencyResolutionResult { PackageManagerFile = relativeFilePath, DependencyResolverStatus = DependencyResolverStatus.MavenNotInstalled };
            if (!_mavenService.IsInstalled()) return result;

            try
            {
                var mavenProjectDirectory = Path.GetDirectoryName(filePath);
                var mavenRows = _mavenService.ResolveDependencies(mavenProjectDirectory);
                // A null conversion result becomes an empty sequence, so nothing is added and the
                // status still becomes Success.
                result.Dependencies.AddRange(TextTreeDependencyResolver<MavenTextTreeRow>.ResolveTreeDependencies(mavenRows).EmptyIfNull());
                result.DependencyResolverStatus = DependencyResolverStatus.Success;
            }
            catch (PackageManagerException e)
            {
                e.Log(Logger);
                result.DependencyResolverStatus = e.Status;
            }
            catch (Exception ex)
            {
                Logger.Error("MavenDependencyResolver failed.", ex);
                result.DependencyResolverStatus = DependencyResolverStatus.ResolveFailed;
            }
            return result;
        }
    }
}
