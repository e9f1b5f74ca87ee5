namespace PelteMex.Rubicon.AtomScripts.Converters
{
    /// <summary>
    /// Converts script blocks to and from various specified formats
    /// </summary>
    public interface IScriptConverter
    {
        /// <summary>
        /// Determines if a specified ast node is supported by this converter.
        /// </summary>
        bool IsNodeSupported(AseCore.Ast.AstNode node);

        /// <summary>
        /// Converts a node in an ast to a script block
        /// </summary>
        ScriptBlock ToScriptBlock(AseCore.Ast.AstNode node);

        /// <summary>
        /// Converts the specified ast node into a rubicon printable script (RTF)
        /// </summary>
        string ToScript(AseCore.Ast.AstNode node);

        /// <summary>
        /// Converts the specified script block representation to its ast equivalent
        /// </summary>
        AseCore.Ast.AstNode ToAstNode(ScriptBlock scriptBlock);
    }
}
