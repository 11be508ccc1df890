using System;
using System.Collections.Generic;
using System.Linq;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// A package found by a resolver, with the ids of the packages it depends on.
    /// </summary>
    public sealed class ResolvedDependency
    {
        public ResolvedDependency(ResolvedDependencyId id, string packageManager)
        {
            Id = id;
            PackageManager = packageManager;
        }

        public ResolvedDependencyId Id { get; }

        public string PackageManager { get; }

        public bool IsDirect { get; set; }

        public bool IsDevelopment { get; set; }

        /// <summary>
        /// Where the package was fetched from, when the resolver knows it.
        /// </summary>
        public string Source { get; set; }

        public List<ResolvedDependencyId> Children { get; } = new List<ResolvedDependencyId>();

        public void AddChild(ResolvedDependencyId childId)
        {
            if (!Children.Contains(childId))
            {
                Children.Add(childId);
            }
        }
    }

    /// <summary>
    /// Name and version; two ids with the same name and version are equal.
    /// </summary>
    public sealed class ResolvedDependencyId : IEquatable<ResolvedDependencyId>
    {
        public ResolvedDependencyId(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; }

        public string Version { get; }

        public bool Equals(ResolvedDependencyId other) => other != null && Name == other.Name && Version == other.Version;

        public override bool Equals(object obj) => Equals(obj as ResolvedDependencyId);

        public override int GetHashCode() => HashCode.Combine(Name, Version);
    }

    public static class ResolvedDependencyCreator
    {
        public static ResolvedDependency Create(string packageManager, string name, string version, bool isDirect, bool isDevelopment = false, string source = null)
            => new ResolvedDependency(new ResolvedDependencyId(name, version), packageManager) { IsDirect = isDirect, IsDevelopment = isDevelopment, Source = source };

        public static ResolvedDependency CreateNpm(string name, string version, bool isDirect, bool isDevelopment, string resolved)
            => Create("Npm", name, version, isDirect, isDevelopment, resolved);

        public static ResolvedDependency CreateYarn(string name, string version, bool isDevelopment, bool isDirect, string sourceControlId)
            => Create("Yarn", name, version, isDirect, isDevelopment, sourceControlId);

        public static ResolvedDependency CreateNuget(string name, string version, bool isDirect)
            => Create("Nuget", name, version, isDirect);

        public static ResolvedDependency CreateComposer(string name, string version, bool isDirect, bool isDevelopment)
            => Create("Composer", name, version, isDirect, isDevelopment);
    }

    public static class ResolvedDependencyDictionaryExtensions
    {
        /// <summary>
        /// Adds the dependency under its id; when the id is already there, its children are merged
        /// into the stored one, which becomes direct if either is.
        /// </summary>
        public static void AddOrMergeValue(this IDictionary<ResolvedDependencyId, ResolvedDependency> dependencies, ResolvedDependency dependency)
        {
            if (!dependencies.TryGetValue(dependency.Id, out var stored))
            {
                dependencies[dependency.Id] = dependency;
                return;
            }

            stored.IsDirect |= dependency.IsDirect;
            foreach (var child in dependency.Children.ToList())
            {
                stored.AddChild(child);
            }
        }
    }
}
