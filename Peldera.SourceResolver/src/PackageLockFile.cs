/*
 * Holds a lock file's name, version, requires flag and a string-keyed dependency map; the map
 * starts empty and, having no setter, can only be filled in place.
 */
using System.Collections.Generic;
// ReSharper disable AutoPropertyCanBeMadeGetOnly.Global
#pragma warning disable 1591
namespace Peldera.SourceResolver
{
    public class PackageLockFile
    {
        public PackageLockFile()
        {
            Dependencies = new Dictionary<string, PackageLockDependency>();
        }

        public Dictionary<string, PackageLockDependency> Dependencies { get; }
        public string Name { get; set; }
        public bool Requires { get; set; }
        public string Version { get; set; }
    }
}
