using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    public interface ISbtService
    {
        bool IsInstalled(string projectDirectory);

        /// <summary>
        /// Runs sbt's update and reads the ivy reports it writes.
        /// </summary>
        IReadOnlyCollection<IvyReport> ResolveDependencies(string buildSbtPath);
    }
}
