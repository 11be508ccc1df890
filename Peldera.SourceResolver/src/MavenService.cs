using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Peldera.SourceResolver
{
    public sealed class MavenService : IMavenService
    {
        public bool IsInstalled() => CommandRunner.IsInstalled(".", "mvn", "--version");

        /// <summary>
        /// Runs `mvn dependency:tree` into a file and reads it; the first line is the project itself.
        /// </summary>
        public IReadOnlyCollection<MavenTextTreeRow> ResolveDependencies(string projectDirectory)
        {
            var outputFile = Path.GetTempFileName();
            try
            {
                CommandRunner.Run(projectDirectory, "mvn", "-q", "-B", "dependency:tree", "-DoutputFile=" + outputFile);
                return File.ReadLines(outputFile).Skip(1).Where(l => l.Trim().Length > 0).Select(l => new MavenTextTreeRow(l)).ToList();
            }
            finally
            {
                File.Delete(outputFile);
            }
        }
    }

    /// <summary>
    /// A line of `mvn dependency:tree` output, e.g. `|  \- group:artifact:jar:1.0:compile`; each
    /// level takes three characters.
    /// </summary>
    public sealed class MavenTextTreeRow : TextTreeRow
    {
        public MavenTextTreeRow(string line)
        {
            var start = line.IndexOfAny("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".ToCharArray());
            Depth = start / 3 - 1;
            var coordinates = line.Substring(start).Split(' ')[0].Split(':');
            Name = coordinates[0] + ":" + coordinates[1];
            Version = coordinates.Length >= 5 ? coordinates[coordinates.Length - 2] : coordinates[coordinates.Length - 1];
        }

        public override string PackageManager => "Maven";
    }
}
