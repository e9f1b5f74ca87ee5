using System.Collections.Generic;
using PelteMex.AseCore.Ast;

namespace PelteMex.Rubicon.AtomScripts
{
    /// <summary>
    /// A call of a script function, with one parameter block for each of its arguments.
    /// </summary>
    public class ActionBlock : ScriptBlock
    {
        public override AstType Type => AstType.ActionBlock;

        public string FunctionName { get; set; }

        public bool HasReturnValue { get; set; }

        public List<ActionBlockParam> Params { get; set; }
    }
}
