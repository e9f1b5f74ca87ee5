using PelteMex.AseCore.Ast;

namespace PelteMex.Rubicon.AtomScripts
{
    /// <summary>
    /// A variable by name; ValueType tells the editor what the variable is expected to hold.
    /// </summary>
    public class VariableBlock : ScriptBlock
    {
        public override AstType Type => AstType.VariableBlock;

        public RubiconValueType ValueType { get; set; }

        public string Value { get; set; }
    }
}
