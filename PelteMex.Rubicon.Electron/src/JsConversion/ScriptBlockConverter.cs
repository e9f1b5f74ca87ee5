/*
 * AutoMapper type converter that rebuilds ScriptBlock trees from PascalCase-keyed dictionaries.
 * ConvertScriptBlock reads the "Type" entry and dispatches to the builder for assignment, action,
 * variable or literal blocks. Assignment blocks and action parameters recurse back through it for
 * their values. Enum and array fields are passed to the renderer value converter given to the
 * constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Ast;
using PelteMex.Rubicon.AtomScripts;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Electron.JsConversion
{
    public class ScriptBlockConverter : ITypeConverter<IDictionary<string, object>, ScriptBlock>
    {
        private readonly IRendererValueConverter _jsConverter;

        public ScriptBlockConverter(IRendererValueConverter jsValueConverter)
        {
            _jsConverter = jsValueConverter;
        }

        /// <summary>
        /// The existing destination is ignored, and a new block is always built.
        /// </summary>
        public ScriptBlock Convert(IDictionary<string, object> source, ScriptBlock dest, ResolutionContext resolutionContext)
        {
            return ConvertScriptBlock(source);
        }

        private ScriptBlock ConvertScriptBlock(IDictionary<string, object> block)
        {
            // A missing key throws KeyNotFoundException, a non-string value throws
            // InvalidCastException, and a name that is not an AstType member makes Enum.Parse
            // throw ArgumentException.
            var type = (AstType)Enum.Parse(typeof(AstType), (string)block["Type"]);

            switch (type)
            {
                
                case AstType.AssignmentBlock:
                    return ConvertAssignmentBlock(block);
                
                case AstType.ActionBlock:
                    return ConvertActionBlock(block);
                
                case AstType.VariableBlock:
                    return ConvertVariableBlock(block);
                
                case AstType.LiteralBlock:
                    return ConvertLiteralBlock(block);
                
                // An AstType member other than these four block kinds also ends up here.
                default:
                    throw new Exception("Invalid script block!");
            }
        }

        public AssignmentBlock ConvertAssignmentBlock(IDictionary<string, object> raw)
        {
            var block = new AssignmentBlock
            { 
                AssignmentVariable = (string) raw["AssignmentVariable"],
                Value = ConvertScriptBlock((IDictionary<string, object>)raw["Value"])
            };

            return block;
        }

        public ActionBlock ConvertActionBlock(IDictionary<string, object> block)
        {
            var rval = new ActionBlock
            {
                DescriptionKey = (string) block["DescriptionKey"],
                FunctionName = (string) block["FunctionName"],
                HasReturnValue = (bool) block["HasReturnValue"],
                Raw = (string) block["Raw"]
            };

            // FirstOrDefault is used rather than the indexer, so a block without a "Params" key
            // gets null Params instead of throwing.
            var rawParams = block.FirstOrDefault(x => x.Key == "Params").Value;
            rval.Params = MarshalActionBlockParams(rawParams);
            return rval;
        }


        public ActionBlockParam ConvertActionBlockParam(IDictionary<string, object> block)
        {
            var result = new ActionBlockParam
            {
                Description = (string) block["Description"],
                Name = (string) block["Name"],
                Type = _jsConverter.ConvertTo<ActionParamType>(block["Type"]),
                EnumOptions = _jsConverter.ConvertTo<string[]>(block["EnumOptions"]),
                Value = ConvertScriptBlock(block["Value"] as IDictionary<string, object>)
            };
            return result;
        }

        public VariableBlock ConvertVariableBlock(IDictionary<string, object> block)
        {
            return new VariableBlock
            {
                Value = (string) block["Value"],
                ValueType = _jsConverter.ConvertTo<RubiconValueType>(block["ValueType"])
            };
        }

        public LiteralBlock ConvertLiteralBlock(IDictionary<string, object> block)
        {
            var literal = new LiteralBlock();
            literal.ValueType = _jsConverter.ConvertTo<RubiconValueType>(block["ValueType"]);
            // Convert.ToString turns a number or a boolean into text and a null into an empty
            // string.
            literal.Value = System.Convert.ToString(block["Value"]);
            // DescriptionKey and Raw are optional on literal blocks and stay unset when absent.
            if (block.ContainsKey("DescriptionKey"))
            {
                literal.DescriptionKey = (string) block["DescriptionKey"];
            }

            if (block.ContainsKey("Raw"))
            {
                literal.Raw = (string) block["Raw"];
            }

            return literal;
        }

        private List<ActionBlockParam> MarshalActionBlockParams(object parameters)
        {
            // A null or non-enumerable value gives a null list rather than an empty one.
            if (!(parameters is IEnumerable paramDictionary))
            {
                return null;
            }
            
            var actionParams = new List<ActionBlockParam>();
            // The foreach cast requires each element to be a dictionary or null; any other element
            // throws InvalidCastException.
            foreach (IDictionary<string, object> blockDict in paramDictionary)
            {
                if (blockDict == null) // Can be sent null when a parameter is optional.
                    continue;

                var actionBlockParam = ConvertActionBlockParam(blockDict);
                actionParams.Add(actionBlockParam);
            }

            return actionParams;
        }
    }
}
