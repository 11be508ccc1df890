/*
 * Plain settable model of a package.json: its name, version, and the dependencies and
 * devDependencies maps keyed by package name.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    public sealed class PackageJsonData
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public Dictionary<string, string> Dependencies { get; set; }

        public Dictionary<string, string> DevDependencies { get; set; }
    }
}
