using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
	/// <summary>
	/// A point in time as a script value. Adding or subtracting a number moves it by that many
	/// seconds, and subtracting two gives the seconds between them (see AstAdd, AstSubtract).
	/// </summary>
	public class AseDateTime : AseType, IComparable
	{
		public DateTime _dateTime;

		public override bool IsValueType { get { return true; } }

		public AseDateTime()
		{
			_dateTime = DateTime.Now;
		}

		public AseDateTime(DateTime dateTime)
		{
			_dateTime = dateTime;
		}

		[ActionAttr(true)]
		public int CompareTo(object obj)
		{
			AseDateTime value = obj as AseDateTime;
			return (value == null) ? 1 : _dateTime.CompareTo(value._dateTime);
		}

		[ActionAttr(true)]
		public override string ToString()
		{
			return _dateTime.ToString(CultureInfo.CurrentCulture);
		}

		[ActionAttr(true)]
		public override AseType Clone()
		{
			return new AseDateTime(_dateTime);
		}

		[ActionAttr(true)]
		public override bool Load(XPathNavigator node, string valStr)
		{
			return DateTime.TryParse(valStr, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out _dateTime);
		}

		[ActionAttr(true)]
		public override bool Save(XmlWriter writer, out string valStr, ref string className)
		{
			valStr = _dateTime.ToString("o", CultureInfo.InvariantCulture);
			return true;
		}
	}
}
