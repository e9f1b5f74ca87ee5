/*
 * An editor block for a constant: its text Value, read according to ValueType.
 */
using PelteMex.AseCore.Ast;

namespace PelteMex.Rubicon.AtomScripts
{
    public class LiteralBlock : ScriptBlock
    {
        public override AstType Type => AstType.LiteralBlock;

        public RubiconValueType ValueType { get; set; }

        public string Value { get; set; }
    }
}
