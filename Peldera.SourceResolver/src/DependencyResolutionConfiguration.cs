/*
 * Holds the per-file resolving configuration keyed by relative manifest path, plus the manifests
 * to skip; both collections start empty and are filled in place.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    public sealed class DependencyResolutionConfiguration
    {
        public DependencyResolutionConfiguration()
        {
            FileResolveConfigurations = new Dictionary<string, ResolvingConfiguration>();
            IgnoreFiles = new List<string>();
        }

        public Dictionary<string, ResolvingConfiguration> FileResolveConfigurations { get; }
        public List<string> IgnoreFiles { get; }
    }
}
