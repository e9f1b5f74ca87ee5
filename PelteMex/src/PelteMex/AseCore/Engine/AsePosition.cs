/*
 * A two-dimensional point held as two doubles, used as a script value that is copied rather than
 * shared. Positions order by X first and then by Y, and go to and from text through TextConverter
 * as a pair of numbers. Script actions build them through the two NewPosition overloads, and the
 * size-and-position overrides read, replace or shift the same two fields.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Core;
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
	// **** AsePosition ****
	[ActionAttr(null, "PositionClass_this_DescriptionKey", ActionCategory.SizePosition)]
	public class AsePosition : AseSizePosType, IComparable
	{
		public double _x;
		public double _y;

		public override bool IsValueType	{ get { return true; } }

		public AsePosition() { }

		public AsePosition(AsePosition pos)
		{
			_x = pos._x;
			_y = pos._y;
		}

		public AsePosition(Point pt)
		{
			_x = pt.X;
			_y = pt.Y;
		}

		public AsePosition(double x, double y)
		{
			_x = x;
			_y = y;
		}

		#region Methods

		[ActionAttr(true)]
		public int CompareTo(object obj)
		{
			AsePosition value = obj as AsePosition;
			// Anything that is not a position, null included, sorts below this one, so the result
			// is 1.
			if (value == null)
				return 1;

			if ((_x == value._x) && (_y == value._y))
				return 0;

			// Compares X first, then Y: (1,5) against (2,0) gives -1 because 1 < 2, and (1,5)
			// against (1,3) gives 1 because the X values tie and 5 > 3.
			return (_x < value._x || (_x == value._x && _y < value._y)) ? -1 : 1;
		}

		[ActionAttr(true)]
		public override string ToString()
		{
			return "X: " + _x + "  Y: " + _y;
		}

		[ActionAttr(true)]
		public override AseType Clone()
		{
			return new AsePosition(this);
		}

		[ActionAttr(true)]
		public override bool Load(XPathNavigator node, string valStr)
		{
			// The text is read into float coordinates and the method returns true whatever the
			// text holds. Save also casts to float, so a saved and reloaded double comes back as
			// the nearest float value, not the exact double.
			PointF ptF = TextConverter.PointF(valStr, PointF.Empty);
			_x = ptF.X;
			_y = ptF.Y;
			return true;
		}

		[ActionAttr(true)]
		public override bool Save(XmlWriter writer, out string valStr, ref string className)
		{
			// Written as the same number pair a size uses, which PointF reads back.
			valStr = TextConverter.ToString(new SizeF((float)_x, (float)_y));
			return true;
		}

		[ActionAttr("NewPosition0_DescriptionKey")]
		public static AsePosition NewPosition()
		{
			return new AsePosition();
		}

		[ActionAttr("NewPosition2_DescriptionKey")]
		public static AsePosition NewPosition([ActionParam("NewPosition2_x_desc")] double x, [ActionParam("NewPosition2_y_desc")] double y)
		{
			return new AsePosition(x, y);
		}

		public static implicit operator System.Drawing.Point(AsePosition pos)
		{
			// Rounds by adding 0.5 and truncating toward zero: 2.5 gives 3 and 2.4 gives 2, but
			// -2.6 gives -2, because -2.6 + 0.5 = -2.1 truncates upward to -2.
			return new System.Drawing.Point((int)(pos._x + 0.5), (int)(pos._y + 0.5));
		}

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

		public override AsePosition Position
		{
			// The getter returns a new object, so changing the result does not move this position.
			// The setter copies the coordinates and does not keep the passed object.
			get { return new AsePosition(_x, _y); }
			set
			{
				_x = value._x;
				_y = value._y;
			}
		}

		#endregion

		#region Methods

		public override void SetPosition(double x, double y)
		{
			_x = x;
			_y = y;
		}

		/// <summary>
		/// Adds a delta, unlike SetPosition, which replaces the coordinates. For example, (3,4)
		/// moved by (1,-2) becomes (4,2).
		/// </summary>
		public override void MovePosition(double x, double y)
		{
			_x += x;
			_y += y;
		}

		public override void MovePosition(AsePosition value)
		{
			_x += value._x;
			_y += value._y;
		}

		#endregion
	}
}
