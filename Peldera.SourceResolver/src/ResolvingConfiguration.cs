/*
 * Pairs a dependency resolver with the options used to resolve one file.
 */
namespace Peldera.SourceResolver
{
    public sealed class ResolvingConfiguration
    {
        public IDependencyResolver DependencyResolver { get; set; }
        public ResolveOptionsBase ResolveOptionsBase { get; set; }
    }
}
