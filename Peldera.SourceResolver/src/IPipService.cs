using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    public interface IPipService
    {
        bool IsInstalled();

        /// <summary>
        /// Installs the requirements and lists the tree of the packages they name.
        /// </summary>
        IReadOnlyCollection<PipTextTreeRow> ResolveDependencies(string requirementsFilePath);
    }
}
