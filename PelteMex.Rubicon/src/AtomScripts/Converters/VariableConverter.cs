/*
 * Converts plain variables, the AstVariableType.Variable kind, to and from VariableBlock, and
 * writes them as script text with up to two index expressions. Each index is written by the
 * converter registered for its node type.
 */
using System;
using System.Text;
using PelteMex.AseCore.Ast;

namespace PelteMex.Rubicon.AtomScripts.Converters
{
    public class VariableConverter : ScriptConverterBase, IScriptConverter
    {
        private readonly Autofac.Features.Indexed.IIndex<AstType, IScriptConverter> _converters;

        public VariableConverter(Autofac.Features.Indexed.IIndex<AstType, IScriptConverter> converters)
        {
            _converters = converters;
        }

        public bool IsNodeSupported(AstNode node)
        {
            // Variables of any other AstVariableType are rejected, so every conversion method here
            // throws on them.
            return node.Type == AstType.Variable && ((AstVariable)node).VarType == AstVariableType.Variable;
        }

        public AstNode ToAstNode(ScriptBlock block)
        {
            if (block.Type != AstType.Variable)
                throw new Exception("Invalid ScriptBlock passed to VariableConverter.ToAstNode");

            var variableBlock = block as VariableBlock;
            // A VariableBlock holds only the name, so the node built here has no index nodes.
            return new AstVariable(variableBlock.Value);
        }

        public string ToScript(AstNode node)
        {
            if(!IsNodeSupported(node))
                throw new Exception("Invalid node passed to VariableConverter.ToScript");

            var variable = (AstVariable)node;
            var sb = new StringBuilder();
            sb.Append(variable.Name);

            // A second index is written only inside the first index's brackets. Example: name arr,
            // number 2 and variable i give arr[2][i], and arr with just 2 gives arr[2].
            if (variable.FirstIndexNode != null)
            {
                sb.Append("[");
                IScriptConverter converter;
                if (_converters.TryGetValue(variable.FirstIndexNode.Type, out converter))
                {
                    sb.Append(converter.ToScript(variable.FirstIndexNode));
                }
                else
                    throw new Exception(string.Format("Unable to convert variable with firstIndexNode of type {0} to script string.", variable.FirstIndexNode.Type));


                if (variable.SecondIndexNode != null)
                {
                    sb.Append("][");
                    
                    IScriptConverter converter2;
                    if (_converters.TryGetValue(variable.SecondIndexNode.Type, out converter2))
                    {
                        sb.Append(converter2.ToScript(variable.SecondIndexNode));
                    }
                    else
                        throw new Exception(string.Format("Unable to convert variable with secondIdnexNode of type {0} to script string.", variable.SecondIndexNode.Type));
                }
                sb.Append("]");
            }

            return sb.ToString();
        }

        public ScriptBlock ToScriptBlock(AstNode node)
        {
            if (!IsNodeSupported(node))
                throw new Exception("Invalid node passed to VariableConverter.ToScriptBlock");

            var variable = (AstVariable)node;

            // Value keeps only the bare name, while Raw keeps the full source line with any
            // indexes.
            return new VariableBlock
            {
                Raw = variable.TextLine,
                ValueType = RubiconValueType.Variable,
                Value = variable.Name
            };
        }
    }
}
