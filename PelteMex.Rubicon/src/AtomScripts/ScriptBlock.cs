using PelteMex.AseCore.Ast;

namespace PelteMex.Rubicon.AtomScripts
{
    /// <summary>
    /// The editor's form of one script expression. Type is the AST kind it converts to, which also
    /// picks its converter.
    /// </summary>
    public abstract class ScriptBlock
    {
        public abstract AstType Type { get; }

        /// <summary>
        /// The script text the block was read from.
        /// </summary>
        public string Raw { get; set; }

        public string DescriptionKey { get; set; }
    }
}
