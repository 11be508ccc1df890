/*
 * Runs npm to install packages, write package-lock.json, read npm's package-lock setting, and list
 * the dependency tree as JSON, which ParseTree turns into a PackageLockFile. Every install runs
 * with scripts, audit and funding output turned off. PackageLockDependency models one listed
 * package, nested through Dependencies. NpmPartialResultFallbackService wraps another npm service
 * and replaces only the tree step with a node script whose output goes through the same ParseTree.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Peldera.SourceResolver.Exceptions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// One package of `npm ls --json --long` output.
    /// </summary>
    public sealed class PackageLockDependency
    {
        public string Version { get; set; }

        public string Resolved { get; set; }

        public bool Dev { get; set; }

        public bool Missing { get; set; }

        public Dictionary<string, PackageLockDependency> Dependencies { get; set; }
    }

    public sealed class NpmService : INpmService
    {
        private const string Npm = "npm";

        public bool IsInstalled() => CommandRunner.IsInstalled(".", Npm, "--version");

        public void RunInstallCommand(string directory) => CommandRunner.Run(directory, Npm, "install", "--ignore-scripts", "--no-audit", "--no-fund");

        public void GeneratePackageLockFile(string directory) =>
            CommandRunner.Run(directory, Npm, "install", "--package-lock-only", "--ignore-scripts", "--no-audit", "--no-fund");

        public PackageLockFile GenerateDependencyTree(string directory, bool ignoreDevDependencies)
        {
            // With --package-lock-only, npm ls reads the lock file instead of node_modules, so a
            // lock file must already exist in the directory.
            var arguments = new List<string> { "ls", "--all", "--json", "--long", "--package-lock-only" };
            if (ignoreDevDependencies)
            {
                arguments.Add("--omit=dev");
            }

            // npm ls exits with an error on missing or invalid packages but still lists the tree.
            return ParseTree(CommandRunner.RunForOutput(directory, Npm, arguments.ToArray()));
        }

        /// <summary>
        /// Output is trimmed and parsed case-insensitively; anything other than "true" counts as
        /// false, as does "false".
        /// </summary>
        public bool GetPackageLockConfigValue(string directory) =>
            bool.TryParse(CommandRunner.Run(directory, Npm, "config", "get", "package-lock").Trim(), out var value) && value;

        internal static PackageLockFile ParseTree(string json)
        {
            try
            {
                // A null deserialization result is reported with the default Failure status;
                // malformed JSON is also reported as Failure, with the parse error kept as the
                // inner exception.
                return JsonConvert.DeserializeObject<PackageLockFile>(json) ?? throw new PackageManagerException("npm listed no dependency tree");
            }
            catch (JsonException e)
            {
                throw new PackageManagerException("npm dependency tree could not be read", DependencyResolverStatus.Failure, e);
            }
        }
    }

    /// <summary>
    /// Takes the dependency tree from a script, run with node on the project directory, that prints
    /// what it could resolve in `npm ls --json` form; everything else is done by the npm service.
    /// </summary>
    public sealed class NpmPartialResultFallbackService : INpmService
    {
        private readonly INpmService _npmService;
        private readonly string _scriptPath;

        public NpmPartialResultFallbackService(INpmService npmService, string scriptPath)
        {
            _npmService = npmService;
            _scriptPath = scriptPath;
        }

        public bool IsInstalled() => _npmService.IsInstalled();

        public void RunInstallCommand(string directory) => _npmService.RunInstallCommand(directory);

        public void GeneratePackageLockFile(string directory) => _npmService.GeneratePackageLockFile(directory);

        /// <summary>
        /// The script receives its absolute path and the project directory; ignoreDevDependencies
        /// is not passed to it.
        /// </summary>
        public PackageLockFile GenerateDependencyTree(string directory, bool ignoreDevDependencies) =>
            NpmService.ParseTree(CommandRunner.Run(directory, "node", Path.GetFullPath(_scriptPath), directory));

        public bool GetPackageLockConfigValue(string directory) => _npmService.GetPackageLockConfigValue(directory);
    }
}
