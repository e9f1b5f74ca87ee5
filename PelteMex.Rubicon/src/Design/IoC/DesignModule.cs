using Autofac;
using PelteMex.Rubicon.Design.AtomProperties;
using PelteMex.Rubicon.Design.DesignToolProviders;

namespace PelteMex.Rubicon.Design.IoC
{
    /// <summary>
    /// The atom property service and the design tool providers, one a dragged item's kind, for
    /// the open activity.
    /// </summary>
    public class DesignModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AtomPropertyAccessor>().As<IAtomPropertyAccessor>();
            builder.RegisterType<AtomPropertyService>().As<IAtomPropertyService>();
            builder.RegisterType<DesignerInterface>().AsSelf();
            builder.RegisterType<SymbolToolProvider>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<ImageToolProvider>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<VideoToolProvider>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<GadgetToolProvider>().AsSelf().InstancePerLifetimeScope();
        }
    }
}
