/*
 * Converts script function calls between three forms: AST nodes, ActionBlock script blocks, and
 * script text of the form name(args). Each parameter is passed to the converter registered in the
 * Autofac index under its AST node type, and colour parameters are sent to a ColorConverter that
 * this class owns. The function store is searched by name and argument count. That search decides
 * whether a call counts as an action with the bool or property flag, and it supplies the parameter
 * names, types and descriptions for ActionBlock. Calls that don't qualify but sit directly under a
 * parameter node are kept whole as expression literals.
 */
using System;
using System.Linq;
using System.Text;
using PelteMex.AseActionCommon;
using PelteMex.AseAtom;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Engine;
using PelteMex.Rubicon.AtomScripts.ValueConverters;

namespace PelteMex.Rubicon.AtomScripts.Converters
{
    public class FunctionConverter : ScriptConverterBase, IScriptConverter
    {
        private readonly IAseFunctionInfoStore _functionStore;
        /// <summary>
        /// Converter lookup keyed by AstType; a key with no registration makes TryGetValue return
        /// false and makes the calling method throw or return null.
        /// </summary>
        private readonly Autofac.Features.Indexed.IIndex<AstType, IScriptConverter> _converters;
        private readonly ColorConverter _colorConverter;

        public FunctionConverter(IAseFunctionInfoStore functionStore, Autofac.Features.Indexed.IIndex<AstType, IScriptConverter> converters)
        {
            _functionStore = functionStore;
            _converters = converters;
            _colorConverter = new ColorConverter();
        }

        public bool IsNodeSupported(AstNode node)
        {
            if (node.Type != AstType.Function)
                return false;

            // A call nested directly in a parameter is accepted whatever its function, because
            // ToScriptBlock can keep it as an expression literal.
            if (node.Parent != null && node.Parent.Type == AstType.Param)
                return true;

            return IsRubiconFunction(node as AstFunction);
        }

        public AstNode ToAstNode(ScriptBlock scriptBlock)
        {
            if (scriptBlock.Type != AstType.Function)
                throw new Exception("Invalid node passed to FunctionConverter");

            var functionBlock = scriptBlock as ActionBlock;
            AstFunction node = new AstFunction(functionBlock.FunctionName);

            // Parameters are converted in list order, so the argument order of the resulting call
            // matches the block.
            foreach (var param in functionBlock.Params)
            {
                var n = ToAstNode(param);

                if(n != null)
                    node.Children.Add(n);
                else
                    throw new Exception("No converter available to parse paramter: param");
            }

            return node;
        }

        AstNode ToAstNode(ActionBlockParam param)
        {
            // A colour parameter given as a literal goes to the colour converter with the whole
            // parameter, not only its value. Any other parameter is converted from its value by
            // the converter for the value's node type, and null is returned when there is none.
            if (param.Value.Type == AstType.Literal && param.Type == ActionParamType.ActionParamColor)
                return _colorConverter.ToAstNode(param);
            else
            {
                IScriptConverter converter;

                if (_converters.TryGetValue(param.Value.Type, out converter))
                    return converter.ToAstNode(param.Value);
            }

            return null;
        }

        public string ToScript(AstNode node)
        {
            if (!IsNodeSupported(node))
                throw new Exception("Invalid node passed to FunctionConverter.ToScript");

            var function = (AstFunction)node;
            var sb = new StringBuilder();
            sb.Append(function.NodeString);
            sb.Append("(");

            // Children form a linked list walked through First and Next, and a comma goes only
            // between arguments. Example: Foo with a number child 3 and a string child a gives
            // Foo(3, "a"), and a call with no children gives Foo().
            for (AstNode param = function.Children.First; param != null; param = param.Next)
            {
                IScriptConverter converter;

                if (_converters.TryGetValue(param.Type, out converter))
                {
                    sb.Append(converter.ToScript(param));
                }
                else
                {
                    throw new Exception(string.Format("No converter available to parse parameter of type {0} to script string", param.Type));
                }
                if (param.Next != null)
                    sb.Append(", ");
            }

            sb.Append(")");

            return sb.ToString();
        }

        public ScriptBlock ToScriptBlock(AstNode node)
        {
            if (!IsNodeSupported(node))
                throw new Exception("Invalid node passed to FunctionConverter");

            
            var function = node as AstFunction;

            // Reached only for calls accepted because their parent is a parameter node: the text
            // right of the first '=' becomes an Expression literal.
            if (!IsRubiconFunction(function))
            {
                string value = GetRhs(function.TextLine);
                return new LiteralBlock { Raw = value, ValueType = RubiconValueType.Expression, Value = value };
            }
            
            // Cannot be null here: IsRubiconFunction already found an entry with this same name
            // and child count.
            var info = _functionStore.FindFunction(function.NodeString, function.NumChildren);
            // AtomContext parameters are removed because they never appear as script arguments, so
            // the remaining entries line up with the children by position.
            var infoParams = info.Params.Where(p => p.Type != typeof(AtomContext));

            // Zip pairs each child with the parameter info at the same position and stops at the
            // shorter sequence. It runs lazily, and ToList below materialises it.
            var functionParams = function.Children.Zip(infoParams, (param, paramInfo) =>
            {
                var type = GetParamValueType(param, paramInfo);
                var value = GetParamScriptBlock(param, paramInfo);
                
                if (type == RubiconValueType.Atom)
                {
                    SetValueType(value, param, RubiconValueType.Atom);
                }
                else if(type == RubiconValueType.Variable)
                {
                    // A variable argument takes the declared type of its parameter: a variable
                    // passed to a double parameter is marked Number, and one passed to a bool
                    // parameter is marked Boolean.
                    var rubiconValueType = ToRubiconValueType(paramInfo.Type);
                    SetValueType(value, param, rubiconValueType);
                }

                // Enum parameters carry their value names as choices; all other parameters get an
                // empty array.
                var options = paramInfo.Type.IsEnum ? ActionValueEnum.ToNameArray(paramInfo.Type) : new string [0];

                return new ActionBlockParam
                {
                    Name = paramInfo.Name,
                    Description = paramInfo.Description,
                    Type = paramInfo.Attribute.ParamType,
                    Value = value,
                    EnumOptions = options
                };

            });


            return new ActionBlock
            {
                Raw = function.TextLine,
                FunctionName = info.Name,
                DescriptionKey = info.DescriptionKey,
                HasReturnValue = HasReturnValue(info),
                Params = functionParams.ToList()
            };

        }

        void SetValueType(ScriptBlock value, AstNode param, RubiconValueType rubiconValueType)
        {
            // Only variable and literal blocks carry a ValueType here; any other block is left
            // unchanged.
            if (param.Type == AstType.Variable)
            {
                ((VariableBlock)value).ValueType = rubiconValueType;
            }
            else if (param.Type == AstType.Literal)
            {
                ((LiteralBlock)value).ValueType = rubiconValueType;
            }
        }

        ScriptBlock GetParamScriptBlock(AstNode param, AseParamInfo info)
        {
            // A function call given for an AseColor parameter is treated as a colour value, not as
            // a nested action call.
            if (param.Type == AstType.Function && info.Type == typeof(AseColor))
                return _colorConverter.ToScriptBlock(param);
            else
            {
                IScriptConverter converter;

                if (!_converters.TryGetValue(param.Type, out converter))
                    return null;

                return converter.ToScriptBlock(param);
            }
        }

        RubiconValueType GetParamValueType(AstNode param, AseParamInfo info)
        {
            // Parameters typed AtomRef or a subclass count as Atom, whatever node was written for
            // them.
            if (info.Type == typeof(AtomRef) || info.Type.IsSubclassOf(typeof(AtomRef)))
                return RubiconValueType.Atom;
            
            return GetValueTypeFromNode(param);
        }

        bool HasReturnValue(AseFunctionInfo info)
        {
            return info.ReturnParam.Type != typeof(void);
        }

        bool IsRubiconFunction(AstFunction functionNode)
        {
            //check if param are not rubicon types
            if (functionNode.Children.Any(IsRubiconParam))
                return false;

            var info = _functionStore.FindFunction(functionNode.NodeString, functionNode.NumChildren);

            if (info == null)
                return false;
            
            // Tag is unboxed to ActionFlags, so the store is expected to keep an ActionFlags value
            // there; an unboxing cast to a different type throws InvalidCastException.
            var flags = (ActionFlags)info.Tag;

            //check if function is a bool or property
            if(flags.HasFlag(ActionFlags.AvailableBool) || flags.HasFlag(ActionFlags.AvailableProperty))
                return true;

            return false;
        }

        bool IsRubiconParam(AstNode param)
        {
            // Despite its name, this returns true for node types other than variable, literal and
            // function.
            if(param.Type != AstType.Variable && param.Type != AstType.Literal && param.Type != AstType.Function)
                return true;

            return false;
        }
    }
}
