/*
 * Installs a requirements file with pip, runs pipdeptree on the package names that
 * RequirementsParser reads from that file, and parses the tree text into rows with a depth, name
 * and version. The service counts as installed only if both pip and pipdeptree respond. ParseLines
 * accepts both the dash-indented layout and the box-drawing layout.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver
{
    public sealed class PipService : IPipService
    {
        public bool IsInstalled() => CommandRunner.IsInstalled(".", "pip", "--version") && CommandRunner.IsInstalled(".", "pipdeptree", "--version");

        public IReadOnlyCollection<PipTextTreeRow> ResolveDependencies(string requirementsFilePath)
        {
            var directory = Path.GetDirectoryName(requirementsFilePath);
            CommandRunner.Run(directory, "pip", "install", "-q", "-r", requirementsFilePath);
            // The names are comma-joined for pipdeptree's -p filter, for example "requests,flask".
            var packages = string.Join(",", RequirementsParser.GetPackageNames(requirementsFilePath));
            var output = CommandRunner.Run(directory, "pipdeptree", "-p", packages);
            return PipTextTreeRow.ParseLines(output);
        }
    }

    /// <summary>
    /// A line of pipdeptree output: `name==version` at the top, below it `  - name [required: ..., installed: version]`,
    /// two spaces a level, or from pipdeptree 2 on `├── name [...]` and `│   └── name [...]`, four characters a level.
    /// </summary>
    public sealed class PipTextTreeRow : TextTreeRow
    {
        private static readonly Regex TopLevel = new Regex(@"^(?<name>[^\s=]+)==(?<version>\S+)");
        private static readonly Regex Child = new Regex(@"^(?<indent>[\s│]*)(?<mark>- |[├└]── )(?<name>\S+) \[required: .*installed: (?<version>[^\]]+)\]");

        public override string PackageManager => "Pip";

        public static IReadOnlyCollection<PipTextTreeRow> ParseLines(string output)
        {
            var rows = new List<PipTextTreeRow>();
            // Trailing spaces and a Windows \r are trimmed before matching. Lines that match
            // neither pattern, such as warnings, add no row.
            foreach (var line in output.Split('\n').Select(l => l.TrimEnd()))
            {
                var child = Child.Match(line);
                var top = TopLevel.Match(line);
                if (child.Success)
                {
                    var indent = child.Groups["indent"].Length;
                    // Dash lines use two characters per level, so "    - six" (indent 4) is depth
                    // 2. Box lines use four characters per level plus one for the mark, so "│
                    // └── six" (indent 4) is depth 2 and "├── six" is depth 1.
                    var depth = child.Groups["mark"].Value == "- " ? indent / 2 : indent / 4 + 1;
                    rows.Add(new PipTextTreeRow { Depth = depth, Name = child.Groups["name"].Value, Version = child.Groups["version"].Value });
                }
                else if (top.Success)
                {
                    rows.Add(new PipTextTreeRow { Depth = 0, Name = top.Groups["name"].Value, Version = top.Groups["version"].Value });
                }
            }

            return rows;
        }
    }

    public static class RequirementsParser
    {
        /// <summary>
        /// The package names of a requirements file, without versions, extras, markers, comments
        /// and pip options.
        /// </summary>
        public static IEnumerable<string> GetPackageNames(string requirementsFilePath)
        {
            // For "Django[argon2]>=4.0 ; python_version>'3'  # web", the comment is cut off and
            // the leading name characters give "Django". Lines starting with a dash, such as -r or
            // --index-url, are skipped.
            return File.ReadLines(requirementsFilePath)
                .Select(line => line.Split('#')[0].Trim())
                .Where(line => line.Length > 0 && !line.StartsWith("-"))
                .Select(line => Regex.Match(line, @"^[A-Za-z0-9._-]+").Value)
                .Where(name => name.Length > 0)
                .ToList();
        }
    }
}
