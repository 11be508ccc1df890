/*
 * Runs sbt update in the folder of a build.sbt and loads each compile report found under target in
 * a resolution-cache folder as an IvyReport. ToResolvedDependenciesTree flattens a report into one
 * entry per kept module revision. Each entry holds the dependency and the ids of the other modules
 * that called it, so a caller can rebuild the graph from those parents.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Peldera.SourceResolver
{
    public sealed class SbtService : ISbtService
    {
        public bool IsInstalled(string projectDirectory) => CommandRunner.IsInstalled(projectDirectory, "sbt", "--script-version");

        public IReadOnlyCollection<IvyReport> ResolveDependencies(string buildSbtPath)
        {
            var projectDirectory = Path.GetDirectoryName(buildSbtPath);
            CommandRunner.Run(projectDirectory, "sbt", "-batch", "update");
            // The search covers every subfolder of target and keeps only paths that contain
            // resolution-cache. If the target folder does not exist, GetFiles throws.
            return Directory.GetFiles(Path.Combine(projectDirectory, "target"), "*-compile.xml", SearchOption.AllDirectories)
                .Where(f => f.Contains("resolution-cache"))
                .Select(f => new IvyReport(XDocument.Load(f)))
                .ToList();
        }
    }

    public sealed class SbtResolvedDependency
    {
        public ResolvedDependency ResolvedDependency { get; set; }

        public IReadOnlyCollection<ResolvedDependencyId> Parents { get; set; }
    }

    /// <summary>
    /// An ivy resolution report: each module revision with the callers that pulled it in; a module
    /// called by the reported project itself is direct.
    /// </summary>
    public sealed class IvyReport
    {
        private readonly XDocument _document;

        public IvyReport(XDocument document)
        {
            _document = document;
        }

        public IReadOnlyCollection<SbtResolvedDependency> ToResolvedDependenciesTree()
        {
            var info = _document.Root.Element("info");
            var project = info.Attribute("organisation").Value + ":" + info.Attribute("module").Value;
            var result = new List<SbtResolvedDependency>();
            foreach (var module in _document.Root.Element("dependencies").Elements("module"))
            {
                var name = module.Attribute("organisation").Value + ":" + module.Attribute("name").Value;
                // Revisions that carry an evicted attribute are left out, so a module yields one
                // entry per remaining revision.
                foreach (var revision in module.Elements("revision").Where(r => r.Attribute("evicted") == null))
                {
                    var callers = revision.Elements("caller")
                        .Select(c => (Name: c.Attribute("organisation").Value + ":" + c.Attribute("name").Value, Version: c.Attribute("callerrev").Value))
                        .ToList();
                    // For report project org:app, a revision called by org:app and by org:lib 1.0
                    // is direct and has the single parent org:lib 1.0; the project itself never
                    // appears as a parent.
                    result.Add(new SbtResolvedDependency
                    {
                        ResolvedDependency = ResolvedDependencyCreator.Create("Sbt", name, revision.Attribute("name").Value, callers.Any(c => c.Name == project)),
                        Parents = callers.Where(c => c.Name != project).Select(c => new ResolvedDependencyId(c.Name, c.Version)).ToList()
                    });
                }
            }

            return result;
        }
    }
}
