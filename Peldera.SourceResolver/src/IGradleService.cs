/*
 * Contract for checking Gradle and reading dependency rows of a whole project or one module,
 * optionally through its wrapper.
 */
using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    public interface IGradleService
    {
        bool IsInstalled();

        IReadOnlyCollection<GradleTextTreeRow> ResolveDependencies(string projectDirectory, bool useGradleWrapper);

        IReadOnlyCollection<GradleTextTreeRow> ResolveModuleDependencies(string projectDirectory, string module, bool useGradleWrapper);
    }
}
