/*
 * Runs dotnet restore in a project directory and reads the obj/project.assets.json it writes into
 * a ProjectLockFile, or returns None when that file is absent. ReadAssets turns each target of the
 * assets file into a map from package name to the package's type, its version, and the versions it
 * declares for its own dependencies.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Peldera.Infra;

namespace Peldera.SourceResolver
{
    public sealed class ProjectLockFile
    {
        /// <summary>
        /// Target framework → package name → package.
        /// </summary>
        public Dictionary<string, Dictionary<string, ProjectLockFileDependency>> TargetFrameworks { get; set; }
    }

    public sealed class ProjectLockFileDependency
    {
        public NugetDependencyType Type { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Dependency name → version.
        /// </summary>
        public Dictionary<string, string> Dependencies { get; set; }
    }

    public enum NugetDependencyType
    {
        Unknown,
        Package,
        Project
    }

    public sealed class NugetService : INugetService
    {
        private const string AssetsFile = "obj/project.assets.json";

        public bool IsInstalled() => CommandRunner.IsInstalled(".", "dotnet", "--version");

        public Maybe<ProjectLockFile> ResolveDependencies(string projectDirectory)
        {
            CommandRunner.Run(projectDirectory, "dotnet", "restore");
            var assetsPath = Path.Combine(projectDirectory, AssetsFile);
            return File.Exists(assetsPath) ? Maybe<ProjectLockFile>.Set(ReadAssets(File.ReadAllText(assetsPath))) : Maybe<ProjectLockFile>.None;
        }

        /// <summary>
        /// Reads the targets of project.assets.json, whose keys are name/version; each dependency
        /// keeps the version that the package declares for it.
        /// </summary>
        internal static ProjectLockFile ReadAssets(string json)
        {
            // If the file has no targets section, the result is a ProjectLockFile whose
            // TargetFrameworks is null, not an empty map.
            var targets = (JObject)JObject.Parse(json)["targets"];
            if (targets == null)
            {
                return new ProjectLockFile();
            }

            var frameworks = new Dictionary<string, Dictionary<string, ProjectLockFileDependency>>();
            foreach (var target in targets.Properties())
            {
                // A key such as "Foo/1.2.0" splits into the name "Foo" and the version "1.2.0".
                // ToDictionary throws if a name repeats within one target, and a package with no
                // dependencies section gets null Dependencies.
                frameworks[target.Name] = ((JObject)target.Value).Properties().ToDictionary(p => p.Name.Split('/')[0], p => new ProjectLockFileDependency
                {
                    Type = ParseType((string)p.Value["type"]),
                    Version = p.Name.Split('/')[1],
                    Dependencies = ((JObject)p.Value["dependencies"])?.Properties().ToDictionary(d => d.Name, d => (string)d.Value)
                });
            }

            return new ProjectLockFile { TargetFrameworks = frameworks };
        }

        /// <summary>
        /// Only the exact lowercase strings "package" and "project" map to named types; any other
        /// value, including a missing type, becomes Unknown.
        /// </summary>
        private static NugetDependencyType ParseType(string type) => type == "package" ? NugetDependencyType.Package
            : type == "project" ? NugetDependencyType.Project : NugetDependencyType.Unknown;
    }
}
