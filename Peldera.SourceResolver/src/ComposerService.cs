/*
 * Wraps composer show in JSON form; the tree variant runs install first, and the two list variants
 * read whatever that install left.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// The JSON of `composer show --format=json`, with or without --tree.
    /// </summary>
    public sealed class ComposerListResult
    {
        /// <summary>
        /// Composer lists packages under installed; if the key is absent the empty list stays.
        /// </summary>
        [JsonProperty("installed")]
        public List<ComposerDependency> Dependencies { get; set; } = new List<ComposerDependency>();
    }

    public sealed class ComposerDependency
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// In tree output, requires nests each package's own dependencies; without it the list
        /// stays empty.
        /// </summary>
        [JsonProperty("requires")]
        public List<ComposerDependency> Dependencies { get; set; } = new List<ComposerDependency>();
    }

    public sealed class ComposerService : IComposerService
    {
        public bool IsInstalled() => CommandRunner.IsInstalled(".", "composer", "--version");

        /// <summary>
        /// Installs the packages first: `composer show` lists installed packages only, and the
        /// resolver asks for the tree before the lists.
        /// </summary>
        public ComposerListResult GenerateDependencyTree(string projectDirectory)
        {
            CommandRunner.Run(projectDirectory, "composer", "install", "--no-interaction");
            return Show(projectDirectory, "--tree");
        }

        public ComposerListResult GenerateAllDependencyList(string projectDirectory) => Show(projectDirectory);

        public ComposerListResult GenerateProductionDependencyList(string projectDirectory) => Show(projectDirectory, "--no-dev");

        private static ComposerListResult Show(string projectDirectory, params string[] options)
        {
            // --no-interaction stops composer from waiting on prompts during an unattended run.
            var arguments = new List<string> { "show", "--format=json", "--no-interaction" };
            arguments.AddRange(options);
            // A null deserialization, such as for the literal null, gives an empty result so
            // callers never get null from Show; a non-zero exit throws from Run first.
            return JsonConvert.DeserializeObject<ComposerListResult>(CommandRunner.Run(projectDirectory, "composer", arguments.ToArray()))
                   ?? new ComposerListResult();
        }
    }
}
