/*
 * Builds Yarn dependency records for a directory from its yarn.lock and package.json. The lock
 * file is parsed into a dictionary keyed by lock entry keys, each a ", "-separated list of
 * "name@range" specifiers. The package.json dependencies and devDependencies are turned into the
 * same "name@range" form and used to flag matching lock entries as direct and as development. Each
 * lock entry is then converted into a ResolvedDependency whose children come from the entry's own
 * dependency list, looked up again in the lock dictionary. Flagging must finish before conversion,
 * because the conversion reads IsDirect and IsDevelopment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Peldera.Infra;

namespace Peldera.SourceResolver {
    public sealed class YarnDependenciesProvider : IYarnDependenciesProvider {

        private readonly IJsonFileParser _jsonParser;
        private const string YarnLockFileName = "yarn.lock";
        private const string PackageJsonFileName = "package.json";

        public YarnDependenciesProvider(IJsonFileParser jsonParser) {
            _jsonParser = jsonParser;
        }

        public IEnumerable<ResolvedDependency> GetDependencies(string dirPath) {
            return CreateDependencies(GetDependenciesById(dirPath));
        }

        /// <summary>
        /// Returns the parsed lock dictionary itself, mutated in place by the two marking steps, so
        /// the flags travel with the entries into CreateDependencies.
        /// </summary>
        private Dictionary<string, YarnPackageLockDependency> GetDependenciesById(string dirPath) {
            Ensure.NotNullOrWhitespace(nameof(dirPath), dirPath);

            var lockedDependencies = YarnLockParser.ParseFile(Path.Combine(dirPath, YarnLockFileName));
            var packageJsonPath = Path.Combine(dirPath, PackageJsonFileName);

            var packageJsonData = _jsonParser.Parse<PackageJsonData>(packageJsonPath);
            var packageDependencies = ConvertToPackageKeys(packageJsonData.Dependencies);
            var devPackageDependencies = ConvertToPackageKeys(packageJsonData.DevDependencies);

            // Development dependencies are included here too, so a dev package ends up both direct
            // and development.
            MarkDirectPackages(packageDependencies.Concat(devPackageDependencies), lockedDependencies);
            MarkDevPackages(devPackageDependencies, lockedDependencies);
            return lockedDependencies;
        }

        private static IReadOnlyCollection<string> ConvertToPackageKeys(Dictionary<string, string> dependencies) {
            return dependencies
                .EmptyIfNull()
                .Select(GeneratePackageKey)
                .ToList();
        }

        private static void MarkDirectPackages(
            IEnumerable<string> packageJsonDependency,
            Dictionary<string, YarnPackageLockDependency> dependencies) {
            // A specifier only matches a lock key that lists it exactly after splitting on ", ";
            // the first such key is flagged, and a specifier with no matching key is ignored.
            foreach (var packageKey in packageJsonDependency) {
                // Example: "lodash@^4.17.0" matches the key "lodash@^4.17.0, lodash@^4.17.15",
                // because splitting yields that exact element.
                var matchingPackageKey = dependencies
                    .Keys
                    .Where(k => k.Split(", ").Contains(packageKey))
                    .FirstOrNone();

                if (matchingPackageKey.HasValue) {
                    dependencies[matchingPackageKey.Value].IsDirect = true;
                }
            }
        }

        private static void MarkDevPackages(
            IEnumerable<string> packageJsonDependency,
            Dictionary<string, YarnPackageLockDependency> dependencies) {

            foreach (var packageKey in packageJsonDependency) {
                var matchingPackageKey = dependencies
                    .Keys
                    .Where(k => k.Split(", ").Contains(packageKey))
                    .FirstOrNone();

                if (matchingPackageKey.HasValue) {
                    dependencies[matchingPackageKey.Value].IsDevelopment = true;
                }
            }
        }

        /// <summary>
        /// Example: the pair ("lodash", "^4.17.0") becomes "lodash@^4.17.0", the same form used
        /// inside lock keys.
        /// </summary>
        private static string GeneratePackageKey(KeyValuePair<string, string> package) {
            return $"{package.Key}@{package.Value}";
        }

        private static IReadOnlyCollection<ResolvedDependency> CreateDependencies(
            Dictionary<string, YarnPackageLockDependency> yarnDependencies) {
            var resolvedList = new List<ResolvedDependency>();

            foreach (var (dependencyKey, yarnPackage) in yarnDependencies) {
                // Lock entries whose first specifier has no '@' are skipped and produce no record.
                if (TryGetNameFromKey(dependencyKey, out var name)) {
                    var sourceControlId = string.Empty;
                    // Keeps only the text before the first '#', so "a#b" gives "a"; with no
                    // Resolved value the id stays empty.
                    if (yarnPackage.Resolved != null) {
                        sourceControlId = yarnPackage.Resolved.Split('#').First();
                    }

                    var yarnResolvedDependency = ResolvedDependencyCreator.CreateYarn(
                        name,
                        yarnPackage.Version,
                        yarnPackage.IsDevelopment,
                        yarnPackage.IsDirect,
                        sourceControlId);
                    AddChildDependencies(yarnPackage.AllDependencies, yarnDependencies, yarnResolvedDependency);
                    resolvedList.Add(yarnResolvedDependency);
                }
            }

            return resolvedList;
        }

        private static void AddChildDependencies(
            IEnumerable<string> valueDependencies,
            Dictionary<string, YarnPackageLockDependency> lockDependencies,
            ResolvedDependency yarnResolvedDependency) {
            foreach (var child in valueDependencies.EmptyIfNull()) {
                // Children are matched with the same split-and-compare rule as direct marking; a
                // child with no lock entry is dropped, and its version comes from the lock entry,
                // not from the specifier.
                var key = lockDependencies.Keys.FirstOrDefault(k => k.Split(", ").Contains(child));
                if (key != null) {
                    var value = lockDependencies[key];
                    if (TryGetNameFromKey(key, out var childDependencyName)) {
                        yarnResolvedDependency.AddChild(new ResolvedDependencyId(childDependencyName, value.Version));
                    }
                }
            }
        }

        private static bool TryGetNameFromKey(
            string yarnDependencyKey,
            out string name) {
            // Only the first specifier of a key supplies the name, since all specifiers in one key
            // share a package.
            var packageVersions = yarnDependencyKey.Split(", ");
            // The greedy first group runs up to the last '@', so "@scope/pkg@^1.0.0" gives the
            // name "@scope/pkg"; on a failed match the name is empty and false is returned.
            var matchFromLock = Regex.Match(
                packageVersions.First(),
                "(?<package>.*)@(?<version>.*)",
                RegexOptions.Compiled);

            name = matchFromLock.Groups["package"].Value;
            return matchFromLock.Success;
        }
    }
}
