using Autofac;
using PelteMex.AseCore.Ast;
using PelteMex.Rubicon.AtomScripts.Converters;

namespace PelteMex.Rubicon.AtomScripts.IoC
{
    /// <summary>
    /// The script converters, keyed by the AST kind each one handles; they find each other through
    /// that index for the parameters and indexes they hold.
    /// </summary>
    public class AtomScriptsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<FunctionConverter>().Keyed<IScriptConverter>(AstType.Function);
            builder.RegisterType<VariableConverter>().Keyed<IScriptConverter>(AstType.Variable);
            builder.RegisterType<LiteralConverter>().Keyed<IScriptConverter>(AstType.Literal);
        }
    }
}
