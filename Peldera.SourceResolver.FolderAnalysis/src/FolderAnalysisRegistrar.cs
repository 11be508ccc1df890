/*
 * Autofac module that registers the folder analysis types as single instances. Both collectors are
 * registered as IFingerprintCollector, so the service's collection receives both of them.
 */
using Autofac;

namespace Peldera.SourceResolver
{
    public sealed class FolderAnalysisRegistrar : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<JavascriptSha1Collector>().As<IFingerprintCollector>().SingleInstance();
            builder.RegisterType<Sha1Collector>().As<IFingerprintCollector>().SingleInstance();

            builder.RegisterType<FingerprintService>().As<IFingerprintService>().SingleInstance();

            builder.RegisterType<FolderAnalyzer>().As<IFolderAnalyzer>().SingleInstance();
        }
    }
}
