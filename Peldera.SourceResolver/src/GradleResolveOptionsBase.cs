using System.Collections.Generic;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Resolve options for a <see cref="GradleDependencyResolver"/>. These contain the information
    /// if a gradle wrapper should be used, as well as the module names of the targeted multi-module
    /// project.
    /// </summary>
    public sealed class GradleResolveOptionsBase : ResolveOptionsBase
    {

        /// <summary>
        /// A null module list becomes empty. Wrapper replacement is off until the analyzer sets it.
        /// </summary>
        public GradleResolveOptionsBase(bool useGradleWrapper, List<string> modules)
        {
            UseGradleWrapper = useGradleWrapper;
            Modules = modules ?? new List<string>();
            ReplaceUserWrapperFiles = false;
            // The options carry a resolver of their own, so merging keeps this one instead of the
            // registered resolver.
            DependencyResolver = new GradleDependencyResolver(new GradleService());
        }

        public bool UseGradleWrapper { get; }

        public bool ReplaceUserWrapperFiles { get; set; }

        public List<string> Modules { get; }
    }
}
