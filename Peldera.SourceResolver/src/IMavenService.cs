/*
 * Contract for checking Maven and reading its dependency tree rows.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    public interface IMavenService
    {
        bool IsInstalled();

        IReadOnlyCollection<MavenTextTreeRow> ResolveDependencies(string projectDirectory);
    }
}
