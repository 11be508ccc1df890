/*
 * An Autofac module that registers the package-manager services, the dependency resolvers, the
 * resolve-options analyzers, and the resolving service with its manager, each as a single shared
 * instance.
 */
using Autofac;

namespace Peldera.SourceResolver
{
    public sealed class DependencyResolverRegistrar : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // SingleInstance means one object per container, so any state these services keep is
            // shared by every scan that uses that container.
            builder.RegisterType<NpmService>().As<INpmService>().SingleInstance();
            builder.RegisterType<PipService>().As<IPipService>().SingleInstance();
            builder.RegisterType<BowerService>().As<IBowerService>().SingleInstance();
            builder.RegisterType<GradleService>().As<IGradleService>().SingleInstance();
            builder.RegisterType<MavenService>().As<IMavenService>().SingleInstance();
            builder.RegisterType<PipService>().As<IPipService>().SingleInstance();
            builder.RegisterType<NugetService>().As<INugetService>().SingleInstance();
            builder.RegisterType<ComposerService>().As<IComposerService>().SingleInstance();
            builder.RegisterType<SbtService>().As<ISbtService>().SingleInstance();
            builder.RegisterType<YarnDependenciesProvider>().As<IYarnDependenciesProvider>().SingleInstance();
            builder.RegisterType<JsonParser>().As<IJsonFileParser>().SingleInstance();
            // All resolvers share the IDependencyResolver service: Autofac gives a consumer of
            // IEnumerable<IDependencyResolver> every one of them in registration order, while a
            // single IDependencyResolver resolves to the last one registered.
            builder.RegisterType<NpmDependencyResolver>().As<IDependencyResolver>().SingleInstance();
            builder.RegisterType<PipDependencyResolver>().As<IDependencyResolver>().SingleInstance();
            builder.RegisterType<NugetDependencyResolver>().As<IDependencyResolver>().SingleInstance();
            builder.RegisterType<BowerDependencyResolver>().As<IDependencyResolver>().SingleInstance();
            builder.RegisterType<GradleDependencyResolver>().As<IDependencyResolver>().SingleInstance();
            builder.RegisterType<MavenDependencyResolver>().As<IDependencyResolver>().SingleInstance();
            builder.RegisterType<YarnDependencyResolver>().As<IDependencyResolver>().SingleInstance();
            builder.RegisterType<ComposerDependencyResolver>().As<IDependencyResolver>().SingleInstance();
            builder.RegisterType<SbtDependencyResolver>().As<IDependencyResolver>().SingleInstance();
            // Both analyzers are registered under IResolveOptionsAnalyzer in the same way, so they
            // are available together as a collection.
            builder.RegisterType<GradleResolveOptionsAnalyzer>().As<IResolveOptionsAnalyzer>().SingleInstance();
            builder.RegisterType<NpmResolveOptionsAnalyzer>().As<IResolveOptionsAnalyzer>().SingleInstance();
            // The service's constructor asks the manager for the combined file pattern, so the
            // manager is created when the service is first resolved.
            builder.RegisterType<DependencyResolvingService>().As<IDependencyResolvingService>().SingleInstance();
            builder.RegisterType<DependencyResolutionManager>().As<IDependencyResolutionManager>().SingleInstance();
        }
    }
}
