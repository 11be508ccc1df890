/*
 * Base type for per-file resolver options, holding a settable reference to a resolver.
 */
namespace Peldera.SourceResolver
{
    public abstract class ResolveOptionsBase
    {
        public IDependencyResolver DependencyResolver { get; set; }
    }
}
