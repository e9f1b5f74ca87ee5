using System.Drawing;

namespace PelteMex.Atom.Render
{
	/// <summary>
	/// The smallest and largest rectangle a content chunk can take.
	/// </summary>
	public struct MinMaxRect
	{
		public MinMaxRect(RectangleF min, RectangleF max)
		{
			Min = min;
			Max = max;
		}

		public RectangleF Min { get; set; }
		public RectangleF Max { get; set; }
	}
}
