/*
 * Wraps a System.Drawing.Color as a script value. Clone copies the colour into a new instance. A
 * script colour can be passed where an action takes a Color parameter, and other target types fall
 * back to AseType. Load and Save turn the colour to and from text through TextConverter.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Core;
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
	/// <summary>
	/// A colour as a script value; it converts to a System.Drawing.Color parameter and is saved
	/// as #RRGGBBAA text.
	/// </summary>
	public class AseColor : AseType
	{
		public Color _color;

		public override bool IsValueType { get { return true; } }

		public AseColor()
		{
		}

		public AseColor(Color color)
		{
			_color = color;
		}

		[ActionAttr(true)]
		public override string ToString()
		{
			return TextConverter.ToString(_color);
		}

		[ActionAttr(true)]
		public override AseType Clone()
		{
			return new AseColor(_color);
		}

		[ActionAttr(true)]
		public override bool CanConvertToType(Type destType)
		{
			// Only Color is handled here; any other target type is decided by the base class.
			return destType == typeof(Color) || base.CanConvertToType(destType);
		}

		[ActionAttr(true)]
		public override object ConvertToType(Type destType)
		{
			return (destType == typeof(Color)) ? (object)_color : base.ConvertToType(destType);
		}

		[ActionAttr(true)]
		public override bool Load(XPathNavigator node, string valStr)
		{
			_color = TextConverter.Color(valStr);
			// The node argument is ignored; the colour comes only from valStr, and the method
			// reports success.
			return true;
		}

		[ActionAttr(true)]
		public override bool Save(XmlWriter writer, out string valStr, ref string className)
		{
			// className is left as the caller passed it.
			valStr = TextConverter.ToString(_color);
			return true;
		}

		public static AseColor NewColor(int red, int green, int blue)
		{
			// FromArgb with three arguments makes an opaque colour (alpha 255). Each value must be
			// 0 to 255, or it throws ArgumentException; NewColor(255, 0, 0) gives opaque red.
			return new AseColor(Color.FromArgb(red, green, blue));
		}
	}
}
