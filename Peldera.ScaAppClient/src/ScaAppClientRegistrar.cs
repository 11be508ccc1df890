/*
 * Autofac module that registers the given configuration instance and the four service client
 * implementations, each client as a single instance. Because AccessControlClient is a singleton,
 * the credentials and token it holds are shared by every service client that receives
 * IAccessControlClient from this container.
 */
using Autofac;


namespace Peldera.ScaAppClient
{
    public sealed class ScaAppClientRegistrar : Module
    {
        private readonly IScaAppClientConfiguration _scaAppClientConfiguration;

        public ScaAppClientRegistrar(IScaAppClientConfiguration scaAppClientConfiguration)
        {
            _scaAppClientConfiguration = scaAppClientConfiguration;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterInstance(_scaAppClientConfiguration).AsSelf().As<IScaAppClientConfiguration>();

            builder.RegisterType<AccessControlClient>().As<IAccessControlClient>().SingleInstance();
            builder.RegisterType<ScanServiceClient>().As<IScanServiceClient>().SingleInstance();
            builder.RegisterType<RiskManagementServiceClient>().As<IRiskManagementServiceClient>().SingleInstance();
            builder.RegisterType<ProjectManagementServiceClient>().As<IProjectManagementServiceClient>().SingleInstance();
        }
    }
}
