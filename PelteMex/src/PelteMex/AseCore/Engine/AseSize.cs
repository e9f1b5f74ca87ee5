/*
 * Holds two mutable geometry values, a size and a rectangle, as public double fields and exposes
 * them through the AseSizePosType overrides. Each can be built from another instance, a
 * System.Drawing struct or separate numbers, and AseSize can also be built from text such as
 * "800x600". Load and Save turn the value into one text string through TextConverter as SizeF or
 * RectangleF, so doubles are cut to float precision on save. Clone and the Size and Position
 * getters hand out new objects, but the rectangle's Rectangle getter hands out the instance
 * itself. The implicit casts to System.Drawing types truncate a size but round a rectangle by
 * adding 0.5.
 */
using System;
using System.Drawing;
using PelteMex.Core;
using System.Xml.XPath;
using System.Xml;
using PelteMex.AseActionCommon;
using PelteMex.LWData;

namespace PelteMex.AseCore.Engine
{
	// **** AseSize ****
	[ActionAttr(null, "SizeClass_this_DescriptionKey", ActionCategory.SizePosition)]
	public class AseSize : AseSizePosType, IComparable
	{
		/// <summary>
		/// Public so that copy constructors, ChangeSize and callers read the other instance's
		/// fields directly.
		/// </summary>
		public double _width;
		public double _height;

		public override bool IsValueType	{ get { return true; } }

		public AseSize() { }

		public AseSize(AseSize size)
		{
			_width = size._width;
			_height = size._height;
		}

		public AseSize(Size size)
		{
			_width = size.Width;
			_height = size.Height;
		}

		public AseSize(double width, double height)
		{
			_width = width;
			_height = height;
		}

		public AseSize(string valStr)
		{
			if (!String.IsNullOrEmpty(valStr))
			{
				// A count of 2 keeps any rest in the second piece: "800x600" gives 800 and 600,
				// and "800" sets only the width and leaves the height 0. int.Parse throws on
				// "12.5x3", and also on "1x2x3" because the second piece is "2x3".
				string[] parms = valStr.Split(new char[] { 'x', 'X', ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
				if (parms != null)
				{
					if (parms.Length > 0)
						_width = int.Parse(parms[0]);
					if (parms.Length > 1)
						_height = int.Parse(parms[1]);
				}
			}
		}

		#region Methods

		[ActionAttr(true)]
		public int CompareTo(object obj)
		{
			// A null or non-AseSize argument returns 1, so this instance sorts after it.
			AseSize value = obj as AseSize;
			if (value == null)
				return 1;

			if ((_width == value._width) &&
					(_height == value._height))
				return 0;

			// Equal sizes give 0. Otherwise the width decides the order, and the height decides
			// between sizes of equal width.
			if (_width != value._width)
				return (_width < value._width) ? -1 : 1;
			return (_height < value._height) ? -1 : 1;
		}

		[ActionAttr(true)]
		public override string ToString()
		{
			return "Width: " + _width + "  Height: " + _height;
		}

		[ActionAttr(true)]
		public override AseType Clone()
		{
			return new AseSize(this);
		}

		[ActionAttr(true)]
		public override bool Load(XPathNavigator node, string valStr)
		{
			// Reads only valStr and ignores node, and it returns true whatever the text held.
			SizeF sizeF = TextConverter.SizeF(valStr);
			_width = sizeF.Width;
			_height = sizeF.Height;
			return true;
		}

		[ActionAttr(true)]
		public override bool Save(XmlWriter writer, out string valStr, ref string className)
		{
			// Writes nothing to writer and leaves className unchanged. The whole value goes back
			// through valStr.
			valStr = TextConverter.ToString(new SizeF((float)_width, (float)_height));
			return true;
		}

		[ActionAttr("NewSize0_DescriptionKey")]
		public static AseSize NewSize()
		{
			return new AseSize();
		}

		[ActionAttr("NewSize2_DescriptionKey")]
		public static AseSize NewSize([ActionParam("NewSize2_width_desc")] double width, [ActionParam("NewSize2_height_desc")] double height)
		{
			return new AseSize(width, height);
		}

		[ActionAttr("NewSize1_DescriptionKey")]
		public static AseSize NewSize([ActionParam("NewSize1_textValue_desc")] string textValue)
		{
			return new AseSize(textValue);
		}

		#region Cast operators

		/// <summary>
		/// The int casts truncate toward zero, so 10.9 becomes 10 and -1.5 becomes -1. A null size
		/// throws NullReferenceException.
		/// </summary>
		public static implicit operator System.Drawing.Size(AseSize size)
		{
			return new System.Drawing.Size((int)size._width, (int)size._height);
		}

		#endregion

		#endregion

		#region Properties

		public override double Width
		{
			get { return _width; }
			set { _width = value; }
		}
		public override double Height
		{
			get { return _height; }
			set { _height = value; }
		}

		public override AseSize Size
		{
			get
			{
				// A fresh copy, so setting its Width or Height does not change this size.
				return new AseSize(_width, _height);
			}
			set
			{
				_width = value.Width;
				_height = value.Height;
			}
		}

		#endregion

		#region Methods

		public override void SetSize(double width, double height)
		{
			_width = width;
			_height = height;
		}

		/// <summary>
		/// Adds deltas rather than replacing values: 100x50 with ChangeSize(10, -5) becomes 110x45.
		/// </summary>
		public override void ChangeSize(double width, double height)
		{
			_width += width;
			_height += height;
		}

		public override void ChangeSize(AseSize value)
		{
			_width += value._width;
			_height += value._height;
		}

		#endregion
	}

	// **** AseRectangle ****
	[ActionAttr(null, "Rectangle_this_DescriptionKey", ActionCategory.SizePosition)]
	public class AseRectangle : AseSizePosType, IComparable
	{
		/// <summary>
		/// Position and extent in the same units, read directly by the copy constructor, CompareTo
		/// and the Rectangle setter.
		/// </summary>
		public double _x;
		public double _y;
		public double _width;
		public double _height;

		public override bool IsValueType	{ get { return true; } }

		public AseRectangle() : base() { }

		public AseRectangle(AseRectangle rect)
		{
			_x = rect._x;
			_y = rect._y;
			_width = rect._width;
			_height = rect._height;
		}

		public AseRectangle(Rectangle rect)
		{
			_x = rect.X;
			_y = rect.Y;
			_width = rect.Width;
			_height = rect.Height;
		}

		public AseRectangle(double x, double y, double width, double height)
		{
			_x = x;
			_y = y;
			_width = width;
			_height = height;
		}

		#region Methods

		[ActionAttr(true)]
		public int CompareTo(object obj)
		{
			// Same null rule as AseSize: a null or non-rectangle argument returns 1.
			AseRectangle value = obj as AseRectangle;
			if (value == null)
				return 1;

			if ((_x == value._x) &&
					(_y == value._y) &&
					(_width == value._width) &&
					(_height == value._height))
				return 0;

			// Equality needs all four fields to match. Otherwise the width picks the order, and
			// the height, then x, then y decide between rectangles that match so far.
			if (_width != value._width)
				return (_width < value._width) ? -1 : 1;
			if (_height != value._height)
				return (_height < value._height) ? -1 : 1;
			if (_x != value._x)
				return (_x < value._x) ? -1 : 1;
			return (_y < value._y) ? -1 : 1;
		}

		[ActionAttr(true)]
		public override string ToString()
		{
			return "X: " + _x + "  Y: " + _y + "  Width: " + _width + "  Height: " + _height;
		}

		[ActionAttr(true)]
		public override AseType Clone()
		{
			return new AseRectangle(this);
		}

		[ActionAttr(true)]
		public override bool Load(XPathNavigator node, string valStr)
		{
			// Replaces all four fields from the text and returns true without checking it.
			RectangleF rectF = TextConverter.RectangleF(valStr);
			_x = rectF.X;
			_y = rectF.Y;
			_width = rectF.Width;
			_height = rectF.Height;
			return true;
		}

		[ActionAttr(true)]
		public override bool Save(XmlWriter writer, out string valStr, ref string className)
		{
			valStr = TextConverter.ToString(new RectangleF((float)_x, (float)_y, (float)_width, (float)_height));
			return true;
		}

		[ActionAttr("NewRectangle0_DescriptionKey")]
		public static AseRectangle NewRectangle()
		{
			return new AseRectangle();
		}

		[ActionAttr("NewRectangle1_DescriptionKey")]
		public static AseRectangle NewRectangle([ActionParam("NewRectangle1_rectangle_desc")] AseRectangle rectangle)
		{
			return new AseRectangle(rectangle);
		}

		[ActionAttr("NewRectangle4_DescriptionKey")]
		public static AseRectangle NewRectangle([ActionParam("NewRectangle4_x_desc")] double x, [ActionParam("NewRectangle4_y_desc")] double y, [ActionParam("NewRectangle4_width_desc")] double width, [ActionParam("NewRectangle4_height_desc")] double height)
		{
			return new AseRectangle(x, y, width, height);
		}

		#region Cast operators

		public static implicit operator System.Drawing.Rectangle(AseRectangle rect)
		{
			// Adding 0.5 before the truncating cast rounds positive values half up: x 2.5 gives 3,
			// and width 10.4 gives 10.
			return new System.Drawing.Rectangle((int)(rect._x + 0.5), (int)(rect._y + 0.5), (int)(rect._width + 0.5), (int)(rect._height + 0.5));
		}

		#endregion

		#endregion

		#region Properties

		public override double Xpos
		{
			get { return _x; }
			set { _x = value; }
		}
		public override double Ypos
		{
			get { return _y; }
			set { _y = value; }
		}
		public override double Width
		{
			get { return _width; }
			set { _width = value; }
		}
		public override double Height
		{
			get { return _height; }
			set { _height = value; }
		}

		public override AsePosition Position
		{
			get
			{
				// Position and Size build new objects, so changes made to the results do not reach
				// this rectangle.
				return new AsePosition(_x, _y);
			}
			set
			{
				// Copies the fields out of value, so a null value throws NullReferenceException.
				_x = value._x;
				_y = value._y;
			}
		}

		public override AseSize Size
		{
			get
			{
				return new AseSize(_width, _height);
			}
			set 
			{
				_width = value.Width;
				_height = value.Height;
			}
		}

		public override AseRectangle Rectangle
		{
			get
			{
				// Returns this instance itself rather than a copy, so a caller that changes the
				// result changes this rectangle.
				return this;
			}
			set
			{
				_x = value._x;
				_y = value._y;
				_width = value._width;
				_height = value._height;
			}
		}

		#endregion

		#region Methods

		public override void SetPosition(double x, double y)
		{
			_x = x;
			_y = y;
		}

		public override void MovePosition(double x, double y)
		{
			_x += x;
			_y += y;
		}

		/// <summary>
		/// Shifts by the offset: a position of (5, 5) moved by (2, -3) becomes (7, 2). Width and
		/// height stay as they are.
		/// </summary>
		public override void MovePosition(AsePosition value)
		{
			_x += value._x;
			_y += value._y;
		}

		public override void SetSize(double width, double height)
		{
			_width = width;
			_height = height;
		}

		public override void ChangeSize(double width, double height)
		{
			_width += width;
			_height += height;
		}

		public override void ChangeSize(AseSize value)
		{
			_width += value._width;
			_height += value._height;
		}

		/// <summary>
		/// Sets position and size in one call, matching the Rectangle setter without needing an
		/// AseRectangle.
		/// </summary>
		public override void SetRectangle(double x, double y, double width, double height)
		{
			_x = x;
			_y = y;
			_width = width;
			_height = height;
		}

		#endregion
	}
}
