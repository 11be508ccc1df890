/*
 * Resolves Gradle dependencies for one build file by querying IGradleService for the project
 * directory and for each configured module. It then builds resolved dependencies from the combined
 * rows with TextTreeDependencyResolver. Wrapper use, module names and optional wrapper-file
 * replacement come from GradleResolveOptionsBase; any other option type falls back to no wrapper
 * and no modules.
 */
using System;
using System.IO;
using System.Linq;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using Peldera.SourceResolver.Exceptions;
using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    public sealed class GradleDependencyResolver : IDependencyResolver
    {
        private const string PackageManagerFileName = "build.gradle";
        private const string PackageManagerExtensionFileName = "build.gradle.kts";
        private static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IGradleService _gradleService;

        public GradleDependencyResolver(IGradleService gradleService)
        {
            _gradleService = gradleService;
        }

        public ScanFilePattern ResolverRequiredFilePatterns => new ScanFilePattern($"{PackageManagerFileName},{PackageManagerExtensionFileName}");

        public DependencyResolutionResult ResolveDependencies(string baseDirectory, string relativeFilePath, ResolveOptionsBase resolveOptions)
        {
            Ensure.NotNullOrWhitespace(nameof(baseDirectory), baseDirectory);
            Ensure.NotNullOrWhitespace(nameof(relativeFilePath), relativeFilePath);
            var filePath = Path.Combine(baseDirectory, relativeFilePath);
            var useGradleWrapper = false;
            var modules = new List<string>();
            // Null or non-Gradle options leave the defaults set above: no wrapper and no modules.
            if (resolveOptions is GradleResolveOptionsBase gradleResolveOptions)
            {
                useGradleWrapper = gradleResolveOptions.UseGradleWrapper;
                modules = gradleResolveOptions.Modules;

                if (gradleResolveOptions.UseGradleWrapper && gradleResolveOptions.ReplaceUserWrapperFiles)
                {
                    // This runs before the installed check and outside the try block. Files are
                    // replaced even when the result is GradleNotInstalled, and an exception here
                    // escapes to the caller instead of becoming a status.
                    GradleWrapperValidationUtil.ReplaceWrapperUserFiles(Path.GetDirectoryName(filePath));
                }
            }

            var result = new DependencyResolutionResult { PackageManagerFile = relativeFilePath, DependencyResolverStatus = DependencyResolverStatus.GradleNotInstalled };

            if (!_gradleService.IsInstalled()) return result;

            var gradleProjectDir = Path.GetDirectoryName(filePath);

            try
            {
                // Module rows are appended after the root rows, so one tree resolution covers the
                // whole build; modules ["core", "api"] mean three service calls.
                var rowList = _gradleService.ResolveDependencies(gradleProjectDir, useGradleWrapper).ToList();
                foreach (var module in modules)
                {
                    rowList.AddRange(_gradleService.ResolveModuleDependencies(gradleProjectDir, module, useGradleWrapper));
                }

                // An empty row list skips tree resolution but still ends as Success with no
                // dependencies.
                if (!rowList.IsNullOrEmpty())
                {
                    result.Dependencies.AddRange(TextTreeDependencyResolver<GradleTextTreeRow>.ResolveTreeDependencies(rowList));
                }
                result.DependencyResolverStatus = DependencyResolverStatus.Success;
            }
            catch (PackageManagerException e)
            {
                e.Log(Logger);
                result.DependencyResolverStatus = e.Status;
            }
            catch (Exception ex)
            {
                Logger.Error("GradleDependencyResolver failed.", ex);
                result.DependencyResolverStatus = DependencyResolverStatus.ResolveFailed;
            }

            return result;
        }
    }
}
