using Autofac;

namespace PelteMex.Rubicon.Printing.IoC
{
    /// <summary>
    /// The page print manager of an open activity (the designer's print factory makes one per
    /// print) and the print data generator it renders with.
    /// </summary>
    public class PrintingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AtomPrintDataGenerator>().AsSelf();
            builder.RegisterType<PagePrintManager>().AsSelf().As<IAtomPrintManager>();
        }
    }
}
