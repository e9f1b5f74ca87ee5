/*
 * Autofac module registering RichTextEditorInterface as itself, so each resolve creates a new
 * instance.
 */
using Autofac;

namespace PelteMex.Rubicon.RichText.IoC
{
    public class RichTextRegistry : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<RichTextEditorInterface>().AsSelf();
        }
    }
}
