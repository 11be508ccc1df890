/*
 * Carries the npm per-file flag that picks a full install over lock-file generation when no lock
 * file exists.
 */
namespace Peldera.SourceResolver
{
    public sealed class NpmResolveOptionsBase : ResolveOptionsBase
    {
        public bool InstallDependencies { get; }

        public NpmResolveOptionsBase(bool installDependencies)
        {
            InstallDependencies = installDependencies;
        }
    }
}
