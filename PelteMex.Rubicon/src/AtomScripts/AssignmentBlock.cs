/*
 * An editor block that sets the named variable to the value its nested block gives.
 */
using PelteMex.AseCore.Ast;

namespace PelteMex.Rubicon.AtomScripts
{
    /// <summary>
    /// "AssignmentVariable = Value".
    /// </summary>
    public class AssignmentBlock : ScriptBlock
    {
        public override AstType Type => AstType.AssignmentBlock;

        public string AssignmentVariable { get; set; }

        public ScriptBlock Value { get; set; }
    }
}
