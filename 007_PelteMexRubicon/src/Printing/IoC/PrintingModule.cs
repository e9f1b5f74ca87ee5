using Autofac;

namespace PelteMex.Rubicon.Printing.IoC
{
    /// <summary>
    /// The open activity's page printing, resolved from its scope (the designer takes a factory).
    /// </summary>
    public class PrintingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AtomPrintDataGenerator>().AsSelf();
            builder.RegisterType<PagePrintManager>().AsSelf();
        }
    }
}
