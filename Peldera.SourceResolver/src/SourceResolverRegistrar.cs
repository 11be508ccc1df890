using System.Threading;
using Autofac;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Registers the dependency resolution and the folder analysis, with the values their classes
    /// take that no other module provides.
    /// </summary>
    public sealed class SourceResolverRegistrar : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<DependencyResolverRegistrar>();
            builder.RegisterModule<FolderAnalysisRegistrar>();
            builder.RegisterInstance(new ScanArguments()).As<IScanArguments>();
            builder.Register(_ => CancellationToken.None).As<CancellationToken>();
        }
    }
}
