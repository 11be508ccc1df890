using System.Collections.Generic;
using System.Linq;

namespace Peldera.SourceResolver
{
    public sealed class BowerService : IBowerService
    {
        public bool IsInstalled() => CommandRunner.IsInstalled(".", "bower", "--version");

        /// <summary>
        /// Installs and runs `bower list`, keeping its tree lines: info lines and the project
        /// itself come before them.
        /// </summary>
        public IReadOnlyCollection<BowerTextTreeRow> ResolveDependencyTree(string projectDirectory)
        {
            CommandRunner.Run(projectDirectory, "bower", "install", "--allow-root");
            var output = CommandRunner.Run(projectDirectory, "bower", "list", "--allow-root");
            return output.Split('\n').Where(l => l.Contains('─') && l.Contains('#')).Select(l => new BowerTextTreeRow(l)).ToList();
        }
    }

    /// <summary>
    /// A line of `bower list` output, e.g. `│ └── jquery#3.6.0`; each level takes two characters.
    /// </summary>
    public sealed class BowerTextTreeRow : TextTreeRow
    {
        public BowerTextTreeRow(string line)
        {
            var start = line.LastIndexOfAny("─┬".ToCharArray()) + 2;
            Depth = (start - 4) / 2;
            var package = line.Substring(start).Trim().Split(' ')[0].Split('#');
            Name = package[0];
            Version = package.Length > 1 ? package[1] : string.Empty;
        }

        public override string PackageManager => "Bower";
    }
}
