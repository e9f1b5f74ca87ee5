using System.Drawing;

namespace PelteMex.Atom.Render
{
	/// <summary>
	/// The area a content chunk is laid out in, and the part of it that is drawn.
	/// </summary>
	public struct RenderPal
	{
		public RenderPal(RectangleF area, RectangleF clip)
		{
			Area = area;
			Clip = clip;
		}

		public RectangleF Area { get; set; }
		public RectangleF Clip { get; set; }
	}
}
