/*
 * Registers the five drag item handlers under the same IDragItemHandler service, each shared
 * within a lifetime scope. Resolving IEnumerable of the service yields all of them, while
 * resolving a single one gives the last registration, VideoDragItemHandler.
 */
using Autofac;
using PelteMex.Rubicon.Design.DragHandlers;
using PelteMex.Rubicon.Input.DragHandlers;

namespace PelteMex.Rubicon.Input.IoC
{
    internal class DragHandlersModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DesignToolDragItemHandler>().As<IDragItemHandler>().InstancePerLifetimeScope();
            builder.RegisterType<DragItemHandler>().As<IDragItemHandler>().InstancePerLifetimeScope();
            builder.RegisterType<GadgetDragItemHandler>().As<IDragItemHandler>().InstancePerLifetimeScope();
            builder.RegisterType<ImageDragItemHandler>().As<IDragItemHandler>().InstancePerLifetimeScope();
            builder.RegisterType<VideoDragItemHandler>().As<IDragItemHandler>().InstancePerLifetimeScope();
        }
    }
}
