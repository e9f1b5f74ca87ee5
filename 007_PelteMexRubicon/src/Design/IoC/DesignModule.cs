using Autofac;
using PelteMex.Rubicon.Design.DesignToolProviders;

namespace PelteMex.Rubicon.Design.IoC
{
    /// <summary>
    /// The design tool providers, one a dragged item's kind, for the drag handlers of the open
    /// activity.
    /// </summary>
    public class DesignModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SymbolToolProvider>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<ImageToolProvider>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<VideoToolProvider>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<GadgetToolProvider>().AsSelf().InstancePerLifetimeScope();
        }
    }
}
