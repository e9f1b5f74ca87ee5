/*
 * Autofac module that registers SymbolEditorInterface as itself and ThumbnailGenerator only as the
 * IAtomImageGenerator service.
 */
using Autofac;

namespace PelteMex.Rubicon.Images.IoC
{
    public class ImagesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<SymbolEditorInterface>();
            builder.RegisterType<ThumbnailGenerator>().As<IAtomImageGenerator>();
        }
    }
}
