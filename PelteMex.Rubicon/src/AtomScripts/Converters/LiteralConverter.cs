/*
 * Converts literal nodes to and from LiteralBlock and writes them back as script text. A string is
 * quoted and escaped, and any other literal is written as its raw token. Value types are mapped in
 * both directions through ScriptConverterBase.
 */
using System;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Compiler;

namespace PelteMex.Rubicon.AtomScripts.Converters
{
    public class LiteralConverter : ScriptConverterBase, IScriptConverter
    {
        public bool IsNodeSupported(AstNode node)
        {
            return node.Type == AstType.Literal;
        }

        public AstNode ToAstNode(ScriptBlock block)
        {
            if (block.Type != AstType.Literal)
                throw new Exception("Invalid ScriptBlock passed to LiteralConverter.ToAstNode");

            var variableBlock = block as LiteralBlock;

            // The block's ValueType selects the node kind. For example, Number with "5" gives an
            // AstNumber, and a block of type Function or Expression makes the factory throw.
            return AstNodeFactory(variableBlock.ValueType, variableBlock.Value);
        }

        public string ToScript(AstNode node)
        {
            if (!IsNodeSupported(node))
                throw new Exception("Invalid AstNode passed to LiteralConverter.ToScript");

            var literal = (AstLiteral)node;

            //escape \ and " if necessary
            if(literal.LiteralType == AstLiteralType.String)
            {
                // A null string value is written as an empty quoted string, "".
                var value = literal.NodeString ?? "";
                return "\"" + AseTokenizer.EscapeString(value, 0, value.Length) + "\"";
            }

            // Numbers and booleans go out as their original token, with no quoting.
            return literal.NodeString;
        }

        public ScriptBlock ToScriptBlock(AstNode node)
        {
            if (!IsNodeSupported(node))
                throw new Exception("Invalid node passed to LiteralConverter.ToScriptBlock");

            var literal = (AstLiteral)node;
            
            return new LiteralBlock
            {
                Raw = literal.TextLine,
                ValueType = GetValueTypeFromNode(literal),
                Value = literal.NodeString
            };
        }
    }
}
