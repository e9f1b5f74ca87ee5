/*
 * Autofac modules for drawing. One fills the renderer registry when the base Atom type has no
 * renderer yet, then registers the drawing surface; the other registers the render-data generator.
 */
using Autofac;
using PelteMex.Atom.Render;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing.IoC
{
    internal class DrawingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The atoms find their renderers through the factory; it is filled once per process.
            if (!AtomRendererFactory.IsAtomTypeRegistered(typeof(Atom.Atom)))
            {
                AtomRendererRegistry.Register();
            }

            // InstancePerLifetimeScope makes IAtomCommander and the concrete type resolve to the
            // same object within one scope.
            builder.RegisterType<ActivityDrawingSurfaceInterface>().As<IAtomCommander>()
                .AsSelf()
                .InstancePerLifetimeScope();
        }
    }

    internal class RenderDataModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // With Autofac's default lifetime, each resolve gets a new generator.
            builder.RegisterType<RenderDataGenerator>().As<IRenderDataGenerator>();
        }
    }
}
