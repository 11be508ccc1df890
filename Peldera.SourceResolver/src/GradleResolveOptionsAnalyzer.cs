/*
 * Builds resolve options for Gradle builds from a list of relative paths. The shallowest build
 * file in a directory tree is treated as the root, and the build files below it are marked as
 * ignored. For each root it checks for a Gradle wrapper next to the build file. It also reads
 * module names from the include lines of a settings.gradle in the same directory, when that file
 * is among the given paths.
 */
using Peldera.Infra;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver
{
    public sealed class GradleResolveOptionsAnalyzer : IResolveOptionsAnalyzer
    {
        private const string GradleBuildFile = "build.gradle";
        private const string GradleBuildKtsFile = "build.gradle.kts";
        private const string SettingsGradleFile = "settings.gradle";
        private const string RegexModuleExtractor = "(\\'(.*)\\')";

        public DependencyResolutionConfiguration GenerateResolveOptions(IReadOnlyCollection<string> relativeFilePaths, string baseDirectory,
            ScanArguments clientScanArguments)
        {
            var combinedResolveConfiguration = new DependencyResolutionConfiguration();
            // File names are lower-cased before comparison, so BUILD.GRADLE also counts.
            var gradleFiles = relativeFilePaths.Where(
                k => Path.GetFileName(k).ToLower().Equals(GradleBuildFile) || Path.GetFileName(k).ToLower().Equals(GradleBuildKtsFile)).ToList();

            // Each pass takes the file in the shortest directory as the root, drops it and all files
            // in its directory or below, and repeats until no Gradle file is left.
            while (gradleFiles.Any())
            {
                // Ties on directory length go to the shorter path, so in one directory
                // build.gradle wins over build.gradle.kts, and the .kts file is then ignored.
                var gradleFile = gradleFiles.OrderBy(k => Path.GetDirectoryName(k).Length).ThenBy(k => k.Length).First();
                var subGradleFiles = gradleFiles.Where(k => k != gradleFile).Where(k => IsSameOrSubDirectory(Path.GetDirectoryName(k), Path.GetDirectoryName(gradleFile))).ToList();
                combinedResolveConfiguration.IgnoreFiles.AddRange(subGradleFiles);

                var gradleResolveOption = GetGradleResolveConfigurationForSingleFile(gradleFile, relativeFilePaths, baseDirectory, clientScanArguments);
                // The constructor leaves ReplaceUserWrapperFiles false, so the client setting is
                // copied in here.
                gradleResolveOption.ReplaceUserWrapperFiles = clientScanArguments.ShouldReplaceGradleWrapperFiles;
                if (!combinedResolveConfiguration.FileResolveConfigurations.ContainsKey(gradleFile))
                {
                    combinedResolveConfiguration.FileResolveConfigurations.Add(gradleFile, new ResolvingConfiguration() { ResolveOptionsBase = gradleResolveOption });
                }
                else
                {
                    combinedResolveConfiguration.FileResolveConfigurations[gradleFile].ResolveOptionsBase = gradleResolveOption;
                }

                gradleFiles.Remove(gradleFile);
                foreach (var subGradleFile in subGradleFiles)
                    gradleFiles.Remove(subGradleFile);
            }

            return combinedResolveConfiguration;
        }

        private static bool IsSameOrSubDirectory(string directory, string parentDirectory)
        {
            // An empty parent means a build file at the base directory, so every other Gradle file
            // counts as below it and is ignored.
            if (string.IsNullOrEmpty(parentDirectory)) return true;
            if (directory == null) return false;
            // Requiring a separator after the parent keeps a directory such as "application" from
            // being taken as below "app".
            return directory == parentDirectory
                   || directory.StartsWith(parentDirectory + Path.DirectorySeparatorChar)
                   || directory.StartsWith(parentDirectory + Path.AltDirectorySeparatorChar);
        }

        private GradleResolveOptionsBase GetGradleResolveConfigurationForSingleFile(string gradleBuild, IReadOnlyCollection<string> files, string baseDirectory,
            ScanArguments clientScanArguments)
        {
            // The wrapper is looked for in the build file's own directory under the base
            // directory.
            var useGradleWrapper = GradleWrapperValidationUtil.IsWrapperInstalled(Path.GetDirectoryName(Path.Combine(baseDirectory, gradleBuild)));
            if (useGradleWrapper && clientScanArguments.ShouldReplaceGradleWrapperFiles)
            {
                GradleWrapperValidationUtil.CheckWrapperDistributionProperty(Path.GetDirectoryName(Path.Combine(baseDirectory, gradleBuild)));
            }
            // The settings file must be in the given path list, not just on disk. For a root
            // build.gradle, GetDirectoryName gives "", so the expected path is just
            // settings.gradle.
            var settingsGradle = files.FirstOrDefault(k => k == Path.Combine(Path.GetDirectoryName(gradleBuild), SettingsGradleFile));
            var modules = new List<string>();
            if (settingsGradle != null)
            {
                var includes = File.ReadLines(Path.Combine(baseDirectory, settingsGradle)).Where(k => k.StartsWith("include"));
                foreach (var line in includes)
                {
                    // The greedy pattern spans from the first to the last single quote on the
                    // line, so all quoted names on it form one match.
                    var matches = Regex.Matches(line, RegexModuleExtractor);
                    if (matches.Any())
                    {
                        // Only the first quoted match per include line is used. It is split on commas,
                        // then spaces, quotes and a leading colon are stripped from each module, so
                        // "include 'core', ':api'" gives "core" and "api".
                        var projectModules = matches[0].Value.Split(',').Select(k => k.Trim(' ', '\'').TrimStart(':'));
                        modules.AddRange(projectModules);
                    }
                }
            }
            return new GradleResolveOptionsBase(useGradleWrapper, modules);
        }
    }
}
