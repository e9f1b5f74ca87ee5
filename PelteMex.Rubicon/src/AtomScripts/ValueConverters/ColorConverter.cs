/*
 * Converts a colour argument between its script form, a call of the colour function with three
 * numbers, and the editor's literal block, which holds the colour as text.
 */
using System;
using System.Drawing;
using PelteMex.AseCore.Ast;
using PelteMex.Core;

namespace PelteMex.Rubicon.AtomScripts.ValueConverters
{
    /// <summary>
    /// A colour argument is written in script as a NewColor(red, green, blue) call and shown in the
    /// editor as one colour literal ("#RRGGBBAA").
    /// </summary>
    public class ColorConverter
    {
        private const string ColorFunction = "NewColor";

        public ScriptBlock ToScriptBlock(AstNode node)
        {
            var function = (AstFunction)node;
            var rgb = new int[3];
            var i = 0;
            // Only the first three arguments are read, and any missing ones stay 0, so
            // NewColor(255) gives red 255, green 0, blue 0. Each argument is parsed in invariant
            // culture and truncated, so 128.7 becomes 128.
            for (var param = function.Children.First; param != null && i < 3; param = param.Next)
                rgb[i++] = (int)double.Parse(param.NodeString, System.Globalization.CultureInfo.InvariantCulture);

            // Color.FromArgb with three values makes the colour opaque and throws for any value
            // outside 0 to 255.
            return new LiteralBlock
            {
                Raw = function.TextLine,
                ValueType = RubiconValueType.String,
                Value = TextConverter.ToString(Color.FromArgb(rgb[0], rgb[1], rgb[2]))
            };
        }

        public AstNode ToAstNode(ActionBlockParam param)
        {
            var literal = param.Value as LiteralBlock;
            if (literal == null)
                throw new Exception("A colour parameter needs a literal value");

            var color = TextConverter.Color(literal.Value);
            var node = new AstFunction(ColorFunction);
            // Only red, green and blue are written back, so any alpha the literal carries is lost.
            node.Children.Add(new AstNumber(color.R.ToString()));
            node.Children.Add(new AstNumber(color.G.ToString()));
            node.Children.Add(new AstNumber(color.B.ToString()));
            return node;
        }
    }
}
