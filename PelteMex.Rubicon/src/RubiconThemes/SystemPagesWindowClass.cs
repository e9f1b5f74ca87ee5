using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;

namespace PelteMex.Rubicon.RubiconThemes
{
/// <summary>
/// Implements system pages.
/// </summary>
public class SystemPagesWindowClass : ThemeWindowClass
{
	/// <summary>
	/// Types of sub-classes in this themeClass.  This enum can be used as an integer value
	/// to store a reference to cell classes in the cells' attributes, to find the appropriate
	/// window class in its ExecuteAttribute() method.
	/// </summary>
	internal enum WindowSubClassId
	{
		/// <summary>
		/// Each value must match the last component of the ThemeSubClassId given to its window in
		/// the constructor (0 to 3). Reordering either side breaks stored references.
		/// </summary>
		Main,
		ModalTitled,
		ModalHeadless,
		MainForToolbar
	}

	public SystemPagesWindowClass(Theme theme) : base(theme, null)
	{
		// The third ThemeSubClassId component must equal the matching WindowSubClassId value.
		AddSubClass(new WindowMain(this, new ThemeSubClassId(0, 0, 0)));
		AddSubClass(new WindowModalTitled(this, new ThemeSubClassId(0, 0, 1)));
		AddSubClass(new WindowModalHeadless(this, new ThemeSubClassId(0, 0, 2)));
		AddSubClass(new WindowMainForShadow(this, new ThemeSubClassId(0, 0, 3)));
	}


	#region Window classes

	/// <summary>
	/// Base class for all windows.
	/// </summary>
	class BaseWindow : ThemedWindow
	{
		public BaseWindow(ThemeClass themeClass, string name, ThemeSubClassId id) : 
			base(themeClass, name, id)
		{
		}

		/// <summary>
		/// The part argument is ignored, so every part of the window gets the same frame part.
		/// Subclasses follow the same pattern with their own part.
		/// </summary>
		protected override ThemePart CreatePart(ThemedWindowPart part)
		{
			return new baseMainPart(this);
		}


		protected class baseMainPart : ThemePart
		{
			public baseMainPart(ThemeSubClass subClass) : base(subClass, "Frame")
			{
				// These are the defaults: a white, flat, borderless rectangle. Each subclass part
				// runs this first and then sets its own values.
				_prop.BgColor = new ThemeColorRef(Color.White);
				_prop.BgGradient = ThemeGradient.None;

				_prop.BorderColor = new ThemeColorRef(null, null, 0);
				_prop.BorderWidth = 0;
				_prop.Shape = ShapeType.Rectangle;
			}
		}
	}


	/// <summary>
	/// Main White Window for a system page.
	/// </summary>
	class WindowMain : BaseWindow
	{
		public WindowMain(ThemeClass themeClass, ThemeSubClassId id) : 
			base(themeClass, "Main Page", id)
		{
		}

		protected override ThemePart CreatePart(ThemedWindowPart part)
		{
			return new myMainPart(this);
		}

		protected class myMainPart : baseMainPart
		{
			public myMainPart(ThemeSubClass subClass) : base(subClass)
			{
				_prop.BgColor = new ThemeColorRef(Color.White);
				_prop.BgGradient = ThemeGradient.None;

				_prop.BorderColor = new ThemeColorRef(null, null, 0);
				_prop.BorderWidth = 0;
				_prop.Shape = ShapeType.Rectangle;
			}
		}
	}


	/// <summary>
	/// Main White Window for a system page, except with shading on the top edge, to give the
	/// appeal that the system page is 'under' a toolbar on the top.
	/// </summary>
	class WindowMainForShadow : BaseWindow
	{
		public WindowMainForShadow(ThemeClass themeClass, ThemeSubClassId id) : 
			base(themeClass, "Main Page (assumes toolbar across top)", id)
		{
		}

		protected override ThemePart CreatePart(ThemedWindowPart part)
		{
			return new myMainPart(this);
		}

		protected class myMainPart : baseMainPart
		{
			public myMainPart(ThemeSubClass subClass) : base(subClass)
			{
				_prop.BgColor = new ThemeColorRef(Color.White);
				_prop.BgGradient = ThemeGradient.None;

				_prop.BorderColor = new ThemeColorRef(null, null, 0);
				_prop.BorderWidth = 0;
				_prop.Shape = ShapeType.Rectangle;
			}


			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, 
				ControlState state)
			{
				// The base fill must come first, or it would paint over the shading lines.
				base.Draw(drawer, rect, props, state);

				int x = rect.X;
				int y = rect.Y;
					
				// Three 1-pixel black lines fade from alpha 128 to 64 to 32 across the top three
				// rows, giving the look of a shadow cast by a toolbar above. They are drawn after
				// the base fill so they sit on top of the background.
				Pen pen = new Pen(Color.FromArgb(128, 0, 0, 0), 1, ThemeLineStyle.Solid);
				drawer.DrawLine(new Point(x, y), new Point(rect.Right, y), pen);
				pen = new Pen(Color.FromArgb(64, 0, 0, 0), 1, ThemeLineStyle.Solid);
				drawer.DrawLine(new Point(x, y + 1), new Point(rect.Right, y + 1), pen);
				pen = new Pen(Color.FromArgb(32, 0, 0, 0), 1, ThemeLineStyle.Solid);
				drawer.DrawLine(new Point(x, y + 2), new Point(rect.Right, y + 2), pen);
			}
		}
	}


	/// <summary>
	/// Window for a modal system page that has a title.  The title is typically black,
	/// and the modal is typically white.
	/// </summary>
	class WindowModalTitled : BaseWindow
	{
		public WindowModalTitled(ThemeClass themeClass, ThemeSubClassId id) : 
			base(themeClass, "Modal Page (with title)", id)
		{
		}

		protected override ThemePart CreatePart(ThemedWindowPart part)
		{
			return new myMainPart(this);
		}

		protected class myMainPart : baseMainPart
		{
			public myMainPart(ThemeSubClass subClass) : base(subClass)
			{
				_prop.BgColor = new ThemeColorRef(Color.White);
				_prop.BgGradient = ThemeGradient.None;

				_prop.BorderColor = Color.FromArgb(255, 195, 195, 195);
				_prop.BorderWidth = 1;
				_prop.Shape = ShapeType.RoundedRect;
			}


			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, 
				ControlState state)
			{
				// The title strip is 40 pixels with a 6-pixel corner radius, but never more than a
				// quarter of the window height. For example, a 100-pixel-high window gets a
				// 25-pixel title and a 3-pixel radius. The clamp applies to any height below 160.
				int titleHeight = 40;
				int roundSize = 6;

				if (rect.Height / 4 < titleHeight)
				{
					titleHeight = rect.Height / 4;
					roundSize = 3;
				}

				Rectangle titleRect = rect;
				titleRect.Height = titleHeight;

				Color titleColor = Color.FromArgb(255, 64, 64, 64);

				Brush titleBrush = ThemeHelper.CreateBrush(titleRect, ThemeGradient.None,
						titleColor, titleColor);

				// The transparent, zero-width pen keeps the title strip free of an outline, so
				// only the main area shows the grey border.
				Pen titlePen = new Pen(Color.Transparent, 0, ThemeLineStyle.Solid);

				// Only the top corners of the title are rounded. The main area below rounds its
				// bottom corners, so together they form one rounded rectangle.
				ThemeHelper.DrawShape(drawer, titleRect, ThemeHelper.RoundRectLocation.Top,
					roundSize, titleBrush, titlePen);

				// for the main, subtract the title size, but make
				// the main part extend by 1 pixel so bottom border
				// doesn't show from the edge.
				Rectangle mainRect = rect;
				mainRect.Y = rect.Y + titleHeight;
				mainRect.Height -= titleHeight;
				mainRect.Width += 1;

				// Background and border come from the theme props and the control state, so
				// overrides and state colours apply to the body. The title colour is fixed and
				// does not change with state.
				Brush bgBrush = ThemeHelper.CreateBrush(mainRect,
						_prop.GetBgGradient(props), 
						IThemeHelper.StateColor(_prop.GetBgColor(props), state),
						_prop.GetBgGradientColor(props));

				int borderWidth = _prop.GetBorderWidth(props);
				Pen borderPen = new Pen(
					IThemeHelper.StateColor(_prop.GetBorderColor(props), state), 
					borderWidth, ThemeLineStyle.Solid);

				ThemeHelper.DrawShape(drawer, mainRect, ThemeHelper.RoundRectLocation.Bottom,
					roundSize, bgBrush, borderPen);
			}
		}
	}


	/// <summary>
	/// Window for a modal system page that has no title.  The modal is typically white;
	/// It has no annotation (such as an 'X' close button) because the user can cancel from
	/// those system pages by simply tapping anywhere outside the modal.
	/// </summary>
	class WindowModalHeadless : BaseWindow
	{
		public WindowModalHeadless(ThemeClass themeClass, ThemeSubClassId id) : 
			base(themeClass, "Modal Page (no title)", id)
		{
		}

		protected override ThemePart CreatePart(ThemedWindowPart part)
		{
			return new myMainPart(this);
		}

		protected class myMainPart : baseMainPart
		{
			public myMainPart(ThemeSubClass subClass) : base(subClass)
			{
				_prop.BgColor = new ThemeColorRef(Color.White);
				_prop.BgGradient = ThemeGradient.None;

				// A light grey 1-pixel border separates the white modal from what lies behind it.
				_prop.BorderColor = Color.FromArgb(255, 195, 195, 195);
				_prop.BorderWidth = 1;
				_prop.Shape = ShapeType.RoundedRect;
			}


			public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, 
				ControlState state)
			{
				Brush bgBrush = ThemeHelper.CreateBrush(rect, _prop.GetBgGradient(props),
						IThemeHelper.StateColor(_prop.GetBgColor(props), state),
						_prop.GetBgGradientColor(props));

				int borderWidth = _prop.GetBorderWidth(props);
				Pen borderPen = new Pen(
					IThemeHelper.StateColor(_prop.GetBorderColor(props), state), 
					borderWidth, ThemeLineStyle.Solid);


				// The corner radius is always 6 here, whatever the window size. This differs from
				// the titled modal, which shrinks its radius for short windows.
				ThemeHelper.DrawShape(drawer, rect, ThemeHelper.RoundRectLocation.All,
					6, bgBrush, borderPen);
			}
		}
	}


	#endregion
}
}
