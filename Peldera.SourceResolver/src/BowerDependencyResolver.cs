/*
 * Resolves Bower dependencies for one manifest by asking IBowerService for a dependency tree of
 * the manifest's directory. It then turns the tree rows into resolved dependencies with
 * TextTreeDependencyResolver. Every return carries the manifest's relative path, and its status
 * records one of three outcomes: Bower missing, success, or the failure that occurred.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.Exceptions;

namespace Peldera.SourceResolver
{
    public sealed class BowerDependencyResolver : IDependencyResolver
    {
        private const string BowerJson = "bower.json";
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IBowerService _bowerService;

        public BowerDependencyResolver(IBowerService bowerService)
        {
            _bowerService = bowerService;
        }

        public ScanFilePattern ResolverRequiredFilePatterns => new ScanFilePattern(BowerJson);

        public DependencyResolutionResult ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptionsBase resolveOptions)
        {
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);
            var filePath = Path.Combine(baseDirectory, relativeFilePath);
            // Starting with BowerNotInstalled lets the early return below report a missing Bower
            // without setting the status again.
            var result = new DependencyResolutionResult { PackageManagerFile = relativeFilePath, DependencyResolverStatus = DependencyResolverStatus.BowerNotInstalled };

            if (!_bowerService.IsInstalled()) return result;

            try
            {
                var bowerProjectDir = Path.GetDirectoryName(filePath);
                var bowerRows = _bowerService.ResolveDependencyTree(bowerProjectDir);
                // EmptyIfNull makes a null tree result add nothing, so the status still becomes
                // Success with no dependencies.
                result.Dependencies.AddRange(TextTreeDependencyResolver<BowerTextTreeRow>.ResolveTreeDependencies(bowerRows).EmptyIfNull());
                result.DependencyResolverStatus = DependencyResolverStatus.Success;
            }
            catch (PackageManagerException e)
            {
                e.Log(Logger);
                // Package-manager failures keep their own status; any other exception maps to
                // ResolveFailed below.
                result.DependencyResolverStatus = e.Status;
            }
            catch (Exception ex)
            {
                Logger.Error("BowerDependencyResolver failed.", ex);
                result.DependencyResolverStatus = DependencyResolverStatus.ResolveFailed;
            }

            return result;
        }
    }
}
