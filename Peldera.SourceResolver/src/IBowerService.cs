/*
 * Contract for checking Bower is present and reading its dependency tree rows.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    public interface IBowerService
    {
        bool IsInstalled();

        IReadOnlyCollection<BowerTextTreeRow> ResolveDependencyTree(string projectDirectory);
    }
}
