using System.Collections.Generic;
using System.IO;
using System.Linq;
using Peldera.SourceResolver.Exceptions;

namespace Peldera.SourceResolver
{
    public sealed class GradleService : IGradleService
    {
        private const string Configuration = "runtimeClasspath";

        public bool IsInstalled() => CommandRunner.IsInstalled(".", "gradle", "--version");

        public IReadOnlyCollection<GradleTextTreeRow> ResolveDependencies(string projectDirectory, bool useGradleWrapper)
            => RunDependencies(projectDirectory, "dependencies", useGradleWrapper);

        public IReadOnlyCollection<GradleTextTreeRow> ResolveModuleDependencies(string projectDirectory, string module, bool useGradleWrapper)
            => RunDependencies(projectDirectory, $":{module.Trim().TrimStart(':')}:dependencies", useGradleWrapper);

        /// <summary>
        /// Runs the dependencies task with the project's wrapper or the installed gradle and keeps
        /// the tree lines, leaving out project dependencies with the rows nested under them (each
        /// module is resolved on its own).
        /// </summary>
        private static IReadOnlyCollection<GradleTextTreeRow> RunDependencies(string projectDirectory, string task, bool useGradleWrapper)
        {
            var gradle = useGradleWrapper ? Path.Combine(projectDirectory, GradleWrapperValidationUtil.WrapperScript) : "gradle";
            var output = CommandRunner.Run(projectDirectory, gradle, "-q", task, "--configuration", Configuration);
            var rows = new List<GradleTextTreeRow>();
            int? projectLevel = null;
            foreach (var line in output.Split('\n').Where(l => (l.StartsWith("+---") || l.StartsWith("\\---") || l.StartsWith("|") || l.StartsWith(" ")) && l.Contains("---")))
            {
                var level = line.IndexOf("--- ");
                if (level > projectLevel)
                {
                    continue;
                }

                projectLevel = line.Contains("--- project ") ? level : (int?)null;
                if (projectLevel == null)
                {
                    rows.Add(new GradleTextTreeRow(line));
                }
            }

            return rows;
        }
    }

    /// <summary>
    /// A line of `gradle dependencies` output, e.g. `|    \--- group:artifact:1.0 -> 1.1 (*)`; each
    /// level takes five characters, and the version after -> is the one resolved.
    /// </summary>
    public sealed class GradleTextTreeRow : TextTreeRow
    {
        public GradleTextTreeRow(string line)
        {
            var start = line.IndexOf("--- ") + 4;
            Depth = (start - 5) / 5;
            var text = line.Substring(start).Replace(" (*)", "").Replace(" (c)", "").Replace(" (n)", "").Trim();
            var parts = text.Split(" -> ");
            var coordinates = parts[0].Split(':');
            Name = coordinates[0] + (coordinates.Length > 1 ? ":" + coordinates[1] : string.Empty);
            Version = parts.Length > 1 ? parts[1].Trim() : coordinates.Length > 2 ? coordinates[2] : string.Empty;
        }

        public override string PackageManager => "Gradle";
    }

    /// <summary>
    /// Checks and regenerates a project's gradle wrapper.
    /// </summary>
    public static class GradleWrapperValidationUtil
    {
        public const string WrapperScript = "gradlew";
        private const string WrapperProperties = "gradle/wrapper/gradle-wrapper.properties";
        private const string TrustedDistributionHost = "https\\://services.gradle.org/distributions/";

        public static bool IsWrapperInstalled(string projectDirectory)
            => File.Exists(Path.Combine(projectDirectory, WrapperScript)) && File.Exists(Path.Combine(projectDirectory, WrapperProperties));

        /// <summary>
        /// Throws unless the wrapper downloads its distribution from the gradle distribution site.
        /// </summary>
        public static void CheckWrapperDistributionProperty(string projectDirectory)
        {
            var distributionUrl = File.ReadLines(Path.Combine(projectDirectory, WrapperProperties))
                .FirstOrDefault(l => l.Trim().StartsWith("distributionUrl="));
            if (distributionUrl == null || !distributionUrl.Trim().Substring("distributionUrl=".Length).StartsWith(TrustedDistributionHost))
            {
                throw new PackageManagerException($"Gradle wrapper distribution is not trusted: {distributionUrl}", DependencyResolverStatus.ResolveFailed);
            }
        }

        /// <summary>
        /// Replaces the user's wrapper scripts and jar by the ones the installed gradle generates.
        /// </summary>
        public static void ReplaceWrapperUserFiles(string projectDirectory)
        {
            CommandRunner.Run(projectDirectory, "gradle", "-q", "wrapper");
        }
    }
}
