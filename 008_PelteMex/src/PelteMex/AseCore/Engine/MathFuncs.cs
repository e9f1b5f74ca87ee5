using System;
using PelteMex.AseActionCommon;

namespace PelteMex.AseCore.Engine
{
	// **** MathFuncs ****
	// Script numbers are doubles; the operators cover + - * / % ^, these the rest.
	[ActionAttr(null, null, ActionCategory.System)]
	public static class MathFuncs
	{
		public static double Abs(double value)
		{
			return Math.Abs(value);
		}

		public static double Round(double value)
		{
			return Math.Round(value, MidpointRounding.AwayFromZero);
		}

		public static double Floor(double value)
		{
			return Math.Floor(value);
		}

		public static double Ceiling(double value)
		{
			return Math.Ceiling(value);
		}

		public static double Sqrt(double value)
		{
			return Math.Sqrt(value);
		}

		public static double Min(double value1, double value2)
		{
			return Math.Min(value1, value2);
		}

		public static double Max(double value1, double value2)
		{
			return Math.Max(value1, value2);
		}
	}
}
