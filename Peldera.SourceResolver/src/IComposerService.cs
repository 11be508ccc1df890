/*
 * Contract for checking Composer and getting its dependency tree, full list or production-only
 * list.
 */
namespace Peldera.SourceResolver
{
    public interface IComposerService
    {
        bool IsInstalled();

        ComposerListResult GenerateDependencyTree(string projectDirectory);

        ComposerListResult GenerateAllDependencyList(string projectDirectory);

        ComposerListResult GenerateProductionDependencyList(string projectDirectory);
    }
}
