/*
 * Holds dependencies and dev dependencies as string-to-string maps; both start empty, and either
 * setter can replace a whole map.
 */
using System.Collections.Generic;
#pragma warning disable 1591
// ReSharper disable once CheckNamespace
namespace Peldera.SourceResolver
{
    public class PackageJsonFile
    {
        public PackageJsonFile()
        {
            Dependencies = new Dictionary<string, string>();
            DevDependencies = new Dictionary<string, string>();
        }

        public Dictionary<string, string> Dependencies { get; set; }
        public Dictionary<string, string> DevDependencies { get; set; }
    }
}
