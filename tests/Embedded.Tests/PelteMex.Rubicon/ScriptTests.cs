/*
 * Checks that the script converter turns parsed action calls into editor blocks and back into the
 * same script text. The constructor builds an engine with its built-ins plus the BlockActions
 * table, passes that function table to a container loaded with the atom-scripts module, and
 * resolves the converter for function nodes. Each test parses its source with the evaluator,
 * converts the node to blocks, then goes from blocks to an AST node and back to text.
 */
using Autofac;
using PelteMex.AseActionCommon;
using PelteMex.AseCore.Ast;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Compiler;
using PelteMex.AseCore.Engine;
using PelteMex.Rubicon.AtomScripts;
using PelteMex.Rubicon.AtomScripts.Converters;
using PelteMex.Rubicon.AtomScripts.IoC;
using Xunit;

namespace Embedded.Tests.PelteMexRubiconScripts
{
	// Actions that the block editor may show, registered in the engine's function table the way
	// the engine registers its own.
	public static class BlockActions
	{
		[ActionAttr(ActionFlags.AvailableProperty, "SetLabel_DescriptionKey")]
		public static void SetLabel([ActionParam(ActionParamType.PlainText, "Text_DescriptionKey")] string text,
			[ActionParam(ActionParamType.Expression, "Size_DescriptionKey")] double size) { }

		/// <summary>
		/// Join returns its string, so its block is expected to report a return value; SetLabel and
		/// Paint return nothing.
		/// </summary>
		[ActionAttr(ActionFlags.AvailableBool, "Join_DescriptionKey")]
		public static string Join([ActionParam(ActionParamType.PlainText, "First_DescriptionKey")] string first,
			[ActionParam(ActionParamType.PlainText, "Second_DescriptionKey")] string second) => first + second;

		[ActionAttr(ActionFlags.AvailableProperty, "Paint_DescriptionKey")]
		public static void Paint([ActionParam(ActionParamType.Color, "Color_DescriptionKey")] AseColor color) { }
	}

	public class ScriptTests
	{
		private readonly AseEvaluator _evaluator = new AseEvaluator();
		private readonly IScriptConverter _converter;

		public ScriptTests()
		{
			var engine = new AseEngine(null);
			engine.AddBuiltIns();
			// This same table is registered below as the IAseFunctionInfoStore, so the converter
			// sees BlockActions beside the built-ins.
			engine.FunctionTable.Add(typeof(BlockActions), true, null);
			var builder = new ContainerBuilder();
			builder.RegisterModule<AtomScriptsModule>();
			builder.RegisterInstance(engine.FunctionTable).As<IAseFunctionInfoStore>();
			// The converter is resolved under the AstType.Function key, the kind of node a call
			// expression like the ones parsed here produces.
			_converter = builder.Build().ResolveKeyed<IScriptConverter>(AstType.Function);
		}

		[Fact]
		public void NestedActionsBecomeBlocksAndComeBackAsTheSameScript()
		{
			// Inside the string literal each inner quote is written after a ~, and the final
			// assertion expects that spelling, the variable name and 2.5 back unchanged.
			var node = _evaluator.EvaluateExpression("SetLabel(Join(\"a ~\"b~\"\", name), 2.5)");
			// The evaluator's error text is the failure message, so a parse failure shows why.
			Assert.True(node != null, _evaluator.Error);

			var block = (ActionBlock)_converter.ToScriptBlock(node);
			var back = _converter.ToScript(_converter.ToAstNode(block));

			Assert.Equal("SetLabel", block.FunctionName);
			Assert.False(block.HasReturnValue);
			var join = (ActionBlock)block.Params[0].Value;
			Assert.True(join.HasReturnValue);
			Assert.Equal(RubiconValueType.String, ((LiteralBlock)join.Params[0].Value).ValueType);
			Assert.Equal("name", ((VariableBlock)join.Params[1].Value).Value);
			// Nothing declares name, yet its block is expected to be typed String, matching the
			// PlainText parameter it fills.
			Assert.Equal(RubiconValueType.String, ((VariableBlock)join.Params[1].Value).ValueType);
			Assert.Equal(RubiconValueType.Number, ((LiteralBlock)block.Params[1].Value).ValueType);
			Assert.Equal("SetLabel(Join(\"a ~\"b~\"\", name), 2.5)", back);
		}

		[Fact]
		public void AColourArgumentIsOneColourLiteralWrittenBackAsANewColorCall()
		{
			var paint = (ActionBlock)_converter.ToScriptBlock(_evaluator.EvaluateExpression("Paint(NewColor(255, 128, 0))"));
			var colour = (LiteralBlock)paint.Params[0].Value;
			// NewColor(255, 128, 0) becomes one literal in #RRGGBBAA form: FF, 80 and 00 for the
			// channels, and FF for the alpha the call did not give.
			Assert.Equal("#FF8000FF", colour.Value);

			colour.Value = "#0080FFFF";

			// The edited literal #0080FFFF writes back as NewColor(0, 128, 255), with the full
			// alpha left out of the call.
			Assert.Equal("Paint(NewColor(0, 128, 255))", _converter.ToScript(_converter.ToAstNode(paint)));
		}
	}
}
