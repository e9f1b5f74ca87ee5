/*
 * A mutable padding value with left, top, right and bottom edges, plus derived totals and a size.
 * Arithmetic and equality work edge by edge. The constructor takes the edges in the order left,
 * top, right, bottom.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace CommonRefactor.Base.DataTypes
{
    /// <summary>
    /// The purpose of this structure is to make AtlasPadding as similar as possible to a Rectangle
    /// In this way it is easy to treat a Rect as a padded rect
    /// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct AtlasPadding
	{
		public static readonly AtlasPadding Empty = new AtlasPadding(0, 0, 0, 0);

		#region Instance properties

		/// <summary>
		/// Example: left 2, top 3, right 4 and bottom 1 give Horizontal 6, Vertical 4 and a Size of
		/// 6 by 4.
		/// </summary>
		public int Horizontal => Left + Right;
		public int Vertical => Top + Bottom;
		public int Top { get; set; }
		public int Right { get; set; }
		public int Left { get; set; }
		public int Bottom { get; set; }

	    /// <summary>
		/// Gets or sets value, only if Top, Bottom, Left and Right are the same
		/// else -1 returned
		/// </summary>
		public int All
		{
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
			get
			{
                // The three equalities together mean all four edges match. For the example above
                // All is -1; a padding with every edge at -1 also reads as -1.
                return 
                    Left == Right && 
                    Top == Bottom && 
                    Left == Top ? Left : -1;
			}
			set
			{
				Bottom = Right = Top = Left = value;
			}
		}

		public Size Size => new Size(Horizontal, Vertical);

	    #endregion

		#region Public methods

        public static AtlasPadding Add(AtlasPadding p1, AtlasPadding p2)
		{
			return new AtlasPadding(
                p1.Left + p2.Left,
                p1.Top + p2.Top,
				p1.Right + p2.Right,
				p1.Bottom + p2.Bottom);
		}

		public static AtlasPadding Subtract(AtlasPadding p1, AtlasPadding p2)
		{
			return new AtlasPadding(
                p1.Left - p2.Left,
                p1.Top - p2.Top,
				p1.Right - p2.Right,
				p1.Bottom - p2.Bottom);
		}

		public override bool Equals(object other)
        {
	        // Only a boxed AtlasPadding can be equal, and the comparison uses the edge-by-edge ==
	        // operator.
	        return other is AtlasPadding padding && this == padding;
        }

		public override int GetHashCode()
		{
		    // XOR of the four edges. Equal paddings give equal hashes, and the same values in
		    // other positions, such as (1,2,3,4) and (4,3,2,1), collide.
		    return Left ^ Right ^ Top ^ Bottom;
		}

		public override string ToString()
		{
			return PelteMex.Core.TextConverter.ToString(this);
		}

		#endregion

		#region Operators

		public AtlasPadding(int all) : this(all, all, all, all)
		{
		}

		public AtlasPadding(int left, int top, int right, int bottom)
		{
			Left = left;
		    Top = top;
			Right = right;
			Bottom = bottom;
		}

		public static AtlasPadding operator +(AtlasPadding p1, AtlasPadding p2)
		{
			return Add(p1, p2);
		}

		public static AtlasPadding operator -(AtlasPadding p1, AtlasPadding p2)
		{
			return Subtract(p1, p2);
		}

		public static bool operator ==(AtlasPadding p1, AtlasPadding p2)
		{
			return p1.Left == p2.Left 
                && p1.Top == p2.Top 
                && p1.Right == p2.Right 
                && p1.Bottom == p2.Bottom;
		}

		public static bool operator !=(AtlasPadding p1, AtlasPadding p2)
		{
			return p1.Left != p2.Left 
                || p1.Top != p2.Top 
                || p1.Right != p2.Right 
                || p1.Bottom != p2.Bottom;
		}
		#endregion
	}
}
