using Autofac;
using PelteMex.Rubicon.Design.DesignToolProviders;
using PelteMex.Rubicon.Design.DragHandlers;
using PelteMex.Rubicon.Input.DragHandlers;

namespace PelteMex.Rubicon.Design.IoC
{
    /// <summary>
    /// The design tool providers, one a dragged item's kind for the open activity, and the
    /// gadget drag handler.
    /// </summary>
    public class DesignModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SymbolToolProvider>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<ImageToolProvider>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<VideoToolProvider>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<GadgetToolProvider>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<GadgetDragItemHandler>().As<IDragItemHandler>();
        }
    }
}
