using System.Collections.Generic;
using System.Linq;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// One line of a tool's indented dependency tree: its depth (0 for direct dependencies), name
    /// and version.
    /// </summary>
    public abstract class TextTreeRow
    {
        public int Depth { get; protected set; }

        public string Name { get; protected set; }

        public string Version { get; protected set; }

        public abstract string PackageManager { get; }
    }

    public static class TextTreeDependencyResolver<TRow> where TRow : TextTreeRow
    {
        /// <summary>
        /// Each row becomes a child of the nearest row above it with a smaller depth; rows at depth 0
        /// are direct. A package met several times is returned once, with all its children.
        /// </summary>
        public static IReadOnlyCollection<ResolvedDependency> ResolveTreeDependencies(IEnumerable<TRow> rows)
        {
            var dependencies = new Dictionary<ResolvedDependencyId, ResolvedDependency>();
            var ancestors = new Stack<(int Depth, ResolvedDependency Dependency)>();
            foreach (var row in rows)
            {
                var dependency = ResolvedDependencyCreator.Create(row.PackageManager, row.Name, row.Version, row.Depth == 0);
                dependencies.AddOrMergeValue(dependency);
                dependency = dependencies[dependency.Id];
                while (ancestors.Count > 0 && ancestors.Peek().Depth >= row.Depth)
                {
                    ancestors.Pop();
                }

                if (ancestors.Count > 0)
                {
                    ancestors.Peek().Dependency.AddChild(dependency.Id);
                }

                ancestors.Push((row.Depth, dependency));
            }

            return dependencies.Values.ToList();
        }
    }
}
