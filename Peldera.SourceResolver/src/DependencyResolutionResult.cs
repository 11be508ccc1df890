/*
 * Holds one manifest's resolved dependencies with the file path and a status saying how resolution
 * ended.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Peldera.Infra;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// The dependencies resolved from one manifest file and how the resolution went.
    /// </summary>
    public sealed class DependencyResolutionResult
    {
        public DependencyResolutionResult()
        {
        }

        public DependencyResolutionResult(IEnumerable<ResolvedDependency> dependencies)
        {
            // A null sequence adds nothing, leaving an empty list.
            Dependencies.AddRange(dependencies.EmptyIfNull());
        }

        public string PackageManagerFile { get; set; }

        public DependencyResolverStatus DependencyResolverStatus { get; set; }

        /// <summary>
        /// Get-only, so callers fill this list in place rather than replacing it.
        /// </summary>
        public List<ResolvedDependency> Dependencies { get; } = new List<ResolvedDependency>();
    }

    /// <summary>
    /// StringEnumConverter writes member names, so renaming a member changes the JSON while
    /// reordering does not.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DependencyResolverStatus
    {
        Unknown,
        Success,
        Resolved,
        PartialSuccess,
        Failure,
        ResolveFailed,
        NotFound,
        SkippedFile,
        ExcludedPatternMatch,
        NpmNotInstalled,
        PipNotInstalled,
        NugetNotInstalled,
        MavenNotInstalled,
        GradleNotInstalled,
        BowerNotInstalled,
        ComposerNotInstalled,
        SbtNotInstalled
    }
}
