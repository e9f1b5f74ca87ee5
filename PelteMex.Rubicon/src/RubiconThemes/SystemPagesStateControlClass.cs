/*
 * Supplies a theme's state-control class with four variants: a default radio/check look and three
 * toggle-set segments (left, middle, right). The constructor registers each variant under the
 * Primary class id, each with its own subclass number. Each variant's CreatePart returns the parts
 * that draw it. The default radio and radio-frame parts choose between their own props and grey
 * unchecked props depending on whether the state is pressed. The toggle segments share
 * BaseToggleSetStateControl: a segment's background part builds an outline path, and the
 * subclass's DrawBorder fills and strokes that path with on or off props.
 */
using System.Drawing;
using PelteMex.Core;
using PelteMex.Themes;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class SystemPagesStateControlClass : ThemeStateControlClass
    {

        /// <summary>
        /// The members take their implicit values 0 to 3, and the constructor casts them to int to
        /// build subclass ids. Reordering or inserting members therefore changes the id each
        /// variant is registered under.
        /// </summary>
        internal enum StateControlSubClassId
        {
            Default,
            ToggleLeft,
            ToggleMiddle,
            ToggleRight,
        }

        public SystemPagesStateControlClass(Theme theme) : base(theme)
        {
            // All four variants share the group and the Primary class id and differ only in the
            // subclass number, so that number is what tells them apart.
            AddSubClass(new DefaultStateControl(this, new ThemeSubClassId(ThemeSubClassGroup.StateControl, (int)StateControlClassId.Primary, (int)StateControlSubClassId.Default)));
            AddSubClass(new ToggleSetRadioLeftControl(this, new ThemeSubClassId(ThemeSubClassGroup.StateControl, (int)StateControlClassId.Primary, (int)StateControlSubClassId.ToggleLeft)));
            AddSubClass(new ToggleSetRadioMiddleControl(this, new ThemeSubClassId(ThemeSubClassGroup.StateControl, (int)StateControlClassId.Primary, (int)StateControlSubClassId.ToggleMiddle)));
            AddSubClass(new ToggleSetRadioRightControl(this, new ThemeSubClassId(ThemeSubClassGroup.StateControl, (int)StateControlClassId.Primary, (int)StateControlSubClassId.ToggleRight)));
        }

        #region subclass
        /// <summary>
        /// Draws radio and check boxes. The four parts it overrides replace the base parts; every
        /// other part type comes from the base class.
        /// </summary>
        private class DefaultStateControl : ThemedStateControl
        {
            /// <summary>
            /// Holds the unchecked look shared by both radio parts: grey border and fill with no
            /// gradient, on an ellipse. The parts reach it by casting their subclass to this type.
            /// </summary>
            protected ThemeProp _uncheckProp;

            public DefaultStateControl(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Default", id)
            {
                _uncheckProp = new ThemeProp(_theme);
                _uncheckProp.BorderColor = Color.FromArgb(255, 164, 164, 164);
                _uncheckProp.BgColor = Color.FromArgb(255, 164, 164, 164);
                _uncheckProp.BgGradient = ThemeGradient.None;
                _uncheckProp.Shape = ShapeType.Ellipse;
            }

            /// <summary>
            /// The radio parts cast their subclass back to DefaultStateControl. They must only be
            /// created here, or that cast throws.
            /// </summary>
            protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
            {
                switch (themeStateControlClassPart)
                {
                    case ThemeStateControlClassPart.Radio: return new MyRadioRadioPart(this);
                    case ThemeStateControlClassPart.RadioFrame: return new MyRadioFramePart(this);
                    case ThemeStateControlClassPart.Check: return new MyCheckCheckPart(this);
                    case ThemeStateControlClassPart.CheckFrame: return new MyCheckFramePart(this);
                    default: return base.CreatePart(themeStateControlClassPart);
                }
            }

            /// <summary>
            /// Draws the inner dot of a radio button. It uses its own blue diagonal gradient when
            /// pressed and the grey unchecked props otherwise.
            /// </summary>
            protected class MyRadioRadioPart : ThemePart
            {
                public MyRadioRadioPart(ThemeSubClass subClass) : base(subClass, "RadioRadioPart")
                {
                    _prop.BorderColor = Color.FromArgb(255, 21, 95, 147);
                    _prop.BgColor = Color.FromArgb(255, 112, 190, 218);
                    _prop.BgGradientColor = Color.FromArgb(255, 21, 95, 147);
                    _prop.BgGradient = ThemeGradient.TopLeftToBottomRight;
                    _prop.Shape = ShapeType.Ellipse;
                }

                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    ThemeProp prop;
                    // Only Pressed and PressedFocus count as selected here. Every other state,
                    // including On, Focus and Cursor, draws with _uncheckProp.
                    if (state == ControlState.Pressed || state == ControlState.PressedFocus)
                        prop = _prop;
                    else
                        prop = ((DefaultStateControl)_subClass)._uncheckProp;
                    // Shrinks the dot by a fifth of the width on every side, using integer
                    // division. A width of 20 gives an inset of 4, and a width of 16 gives 32 / 10
                    // = 3.
                    int inset = (rect.Width * 2) / 10;
                    var r = ThemeHelper.InsetRect(rect, inset);
                    // The brush is sized to the inset rectangle r, so the gradient spans the dot
                    // itself rather than the whole frame.
                    Brush bgBrush = ThemeHelper.CreateBrush(r, prop.GetBgGradient(props), prop.GetBgColor(props).StateColor(state), prop.GetBgGradientColor(props));
                    drawer.DrawEllipse(r, bgBrush);
                }
            }

            /// <summary>
            /// Draws the ellipse outline around the radio dot. Its constructor sets nothing, so
            /// when pressed it draws with whatever defaults the ThemePart base gives _prop.
            /// </summary>
            protected class MyRadioFramePart : ThemePart
            {
                public MyRadioFramePart(ThemeSubClass subClass) : base(subClass, "RadioFramePart")
                {

                }

                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    ThemeProp prop;
                    // Uses the same pressed test as the dot, so the outline and the dot always
                    // switch between the two prop sets together.
                    if (state == ControlState.Pressed || state == ControlState.PressedFocus)
                        prop = _prop;
                    else
                        prop = ((DefaultStateControl)_subClass)._uncheckProp;
                    // The pen width comes from the chosen prop set resolved against the caller's
                    // props. The unchecked set never assigns a width, so its width depends on
                    // ThemeProp defaults.
                    int borderWidth = prop.GetBorderWidth(props);
                    Pen borderPen = new Pen(prop.GetBorderColor(props).StateColor(state), borderWidth);
                    drawer.DrawEllipse(rect, borderPen);
                }
            }

            /// <summary>
            /// Draws a green check mark with no border width, and only in certain states.
            /// </summary>
            protected class MyCheckCheckPart : ThemePart
            {
                public MyCheckCheckPart(ThemeSubClass subClass) : base(subClass, "CheckCheckPart")
                {
                    _prop.BorderWidth = 0;
                    _prop.BgColor = Color.Green;
                    _prop.BgGradient = ThemeGradient.None;
                }

                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    // The mark appears for Pressed, Focus, Cursor and PressedFocus. In any other
                    // state, including On and Off, nothing is drawn.
                    if (state != ControlState.Pressed && state != ControlState.Focus && state != ControlState.Cursor && state != ControlState.PressedFocus)
                        return;
                    // The horizontal and vertical insets differ. A 24 by 16 rectangle is inset by
                    // 4 horizontally and 2 vertically before the check shape is drawn into it.
                    Size inset = new Size(rect.Width / 6, rect.Height / 8);
                    Rectangle r = ThemeHelper.InsetRect(rect, inset);
                    // The check outline comes from the theme's shape table, keyed by
                    // ShapeType.Check, rather than being built here.
                    ThemeShape shape = _theme.Shapes[ShapeType.Check];
                    int borderWidth = _prop.GetBorderWidth(props);
                    Pen borderPen = new Pen(_prop.GetBorderColor(props).StateColor(state), borderWidth);
                    // Unlike the shape's bounds, the brush spans the full rectangle. Because the
                    // gradient is None, only the solid green fill is affected.
                    Brush bgBrush = ThemeHelper.CreateBrush(rect, _prop.GetBgGradient(props), _prop.GetBgColor(props).StateColor(state), _prop.GetBgGradientColor(props));
                    shape.Draw(drawer, r, bgBrush, borderPen);
                }
            }

            /// <summary>
            /// Draws the check box itself, a white box with a one-pixel black border, in every
            /// state.
            /// </summary>
            protected class MyCheckFramePart : ThemePart
            {
                public MyCheckFramePart(ThemeSubClass subClass) : base(subClass, "CheckFramePart")
                {
                    _prop.BorderWidth = 1;
                    _prop.BorderColor = Color.Black;
                    _prop.BgColor = Color.White;
                    _prop.BgGradient = ThemeGradient.None;
                }

                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    // The fixed inset of 3 is passed to ThemeHelper.DrawShape together with the
                    // rectangle, whatever the rectangle's size.
                    int inset = 3;
                    int borderWidth = _prop.GetBorderWidth(props);
                    Pen borderPen = new Pen(_prop.GetBorderColor(props).StateColor(state), borderWidth);
                    Brush bgBrush = ThemeHelper.CreateBrush(rect, _prop.GetBgGradient(props), _prop.GetBgColor(props).StateColor(state), _prop.GetBgGradientColor(props));
                    ThemeHelper.DrawShape(drawer, rect, inset, bgBrush, borderPen);
                }
            }
        }

        /// <summary>
        /// Shared base for the three toggle-set segments. It owns the on and off prop sets and the
        /// corner radius, and it paints whatever outline path the derived background part supplies.
        /// </summary>
        private class BaseToggleSetStateControl : ThemedStateControl
        {
            /// <summary>
            /// Public so that the background parts, which hold only a ThemeSubClass reference, can
            /// reach them after a cast.
            /// </summary>
            public ThemeProp ToggleSetOnProps;
            public ThemeProp ToggleSetOffProps;
            /// <summary>
            /// Half the corner diameter used by the left and right segment paths. The default is 6,
            /// which gives 12-pixel arcs.
            /// </summary>
            public int ToggleSetRadius;

            public BaseToggleSetStateControl(ThemeClass themeClass, string name, ThemeSubClassId id)
                : base(themeClass, name, id)
            {
                ToggleSetOnProps = new ThemeProp(_theme);
                ToggleSetOffProps = new ThemeProp(_theme);

                // SetToggleSetProps is virtual and runs inside this constructor, before any
                // derived constructor body. An override may touch only the fields already created
                // above.
                SetToggleSetProps();
            }

            /// <summary>
            /// The on set is a flat grey 188 fill. The off set is a near-white 253 fill with a
            /// DownSemiCircular gradient toward 231. Both have a one-pixel grey 153 border.
            /// </summary>
            protected virtual void SetToggleSetProps()
            {
                ToggleSetOnProps.BgColor = new ThemeColorRef(Color.FromArgb(255, 188, 188, 188));
                ToggleSetOnProps.BgGradient = ThemeGradient.None;
                ToggleSetOnProps.BorderColor = new ThemeColorRef(Color.FromArgb(255, 153, 153, 153));
                ToggleSetOnProps.BorderWidth = 1;

                ToggleSetOffProps.BgColor = new ThemeColorRef(Color.FromArgb(255, 253, 253, 253));
                ToggleSetOffProps.BgGradient = ThemeGradient.DownSemiCircular;
                ToggleSetOffProps.BgGradientColor = new ThemeColorRef(Color.FromArgb(255, 231, 231, 231));
                ToggleSetOffProps.BorderColor = new ThemeColorRef(Color.FromArgb(255, 153, 153, 153));
                ToggleSetOffProps.BorderWidth = 1;

                ToggleSetRadius = 6;
            }

            public virtual void DrawBorder(ShapeDrawer drawer, Rectangle rect, DrawingPath path, ThemeProp props, ControlState state)
            {
                ThemeProp prop;
                // Only ControlState.On selects the on set. Every other state, including pressed
                // and focus states, draws with the off set.
                if (state == ControlState.On)
                    prop = ToggleSetOnProps;
                else
                    prop = ToggleSetOffProps;

                Brush bgBrush = ThemeHelper.CreateBrush(rect, prop.GetBgGradient(props), prop.GetBgColor(props).StateColor(state), prop.GetBgGradientColor(props));

                int borderWidth = prop.GetBorderWidth(props);
                Pen borderPen = new Pen(prop.GetBorderColor(props).StateColor(state), borderWidth);

                // The fill and stroke follow the supplied path, while the brush is built from the
                // rectangle passed in.
                ThemeHelper.DrawShape(drawer, path, bgBrush, borderPen);
            }

            /// <summary>
            /// The text and image parts for both on and off states become EmptyPart, so a toggle
            /// segment draws only its background.
            /// </summary>
            protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
            {
                switch (themeStateControlClassPart)
                {
                    case ThemeStateControlClassPart.Background: return new BaseBackgroundPart(this);

                    case ThemeStateControlClassPart.ToggleSetOnText:
                    case ThemeStateControlClassPart.ToggleSetOnImage:
                    case ThemeStateControlClassPart.ToggleSetOffText:
                    case ThemeStateControlClassPart.ToggleSetOffImage:
                        return new EmptyPart(this);

                    default: return base.CreatePart(themeStateControlClassPart);
                }
            }

            /// <summary>
            /// Ignores the state and props it is given and always draws the background part in the
            /// Off state, through the part's three-argument Draw.
            /// </summary>
            public override void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
            {
                _parts[(int)ThemeStateControlClassPart.Background].Draw(drawer, rect, ControlState.Off);
            }

            /// <summary>
            /// Only the text rectangle is calculated by the base class. Every other rectangle type
            /// is returned unchanged, so parts fill the full control area.
            /// </summary>
            public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
            {
                if (rectType == ThemeRect.Text)
                    return base.GetRect(rectType, rect, props);
                else
                    return rect;
            }

            /// <summary>
            /// Transparent defaults make this part invisible on its own. It paints only when a
            /// derived part returns a path from GetBorderPath.
            /// </summary>
            protected class BaseBackgroundPart : ThemePart
            {
                public BaseBackgroundPart(ThemeSubClass subClass) : base(subClass, "BackgroundPart")
                {
                    _prop.BgColor = Color.Transparent;
                    _prop.BorderColor = Color.Transparent;
                }

                /// <summary>
                /// Returning null here skips drawing entirely, which is what the base part does.
                /// </summary>
                protected virtual DrawingPath GetBorderPath(Rectangle rect, ThemeProp props)
                {
                    return null;
                }

                protected virtual DrawingPath GetShadowPath(Rectangle rect, ThemeProp props)
                {
                    return null;
                }

                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                    DrawingPath borderPath = GetBorderPath(rect, props);
                    // Painting is handed to the owning subclass, which picks the on or off props.
                    // The cast requires that this part belongs to a BaseToggleSetStateControl.
                    if (borderPath != null)
                        ((BaseToggleSetStateControl)_subClass).DrawBorder(drawer, rect, borderPath, props, state);
                }
            }

            /// <summary>
            /// Draws nothing. It fills toggle-set part slots that must exist but have nothing to
            /// show.
            /// </summary>
            protected class EmptyPart : ThemePart
            {
                public EmptyPart(ThemeSubClass subClass) : base(subClass, "EmptyPart")
                { }

                public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
                {
                }
            }
        }

        /// <summary>
        /// Left segment: rounded corners on the left, a straight edge on the right.
        /// </summary>
        private class ToggleSetRadioLeftControl : BaseToggleSetStateControl
        {
            public ToggleSetRadioLeftControl(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Toggle Set - left", id)
            {
            }

            protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
            {
                switch (themeStateControlClassPart)
                {
                    case ThemeStateControlClassPart.Background: return new MyBackgroundPart(this);

                    default: return base.CreatePart(themeStateControlClassPart);
                }
            }

            protected class MyBackgroundPart : BaseBackgroundPart
            {
                public MyBackgroundPart(ThemeSubClass subClass) : base(subClass)
                {
                }

                /// <summary>
                /// The path geometry uses this part's own border width, which may differ from the
                /// width of the on or off set that later strokes it.
                /// </summary>
                protected override DrawingPath GetBorderPath(Rectangle rect, ThemeProp props)
                {
                    int borderWidth = _prop.GetBorderWidth(props);
                    // With the default radius of 6 the diameter is 12. For an adjusted box at 0,0
                    // with height 24, the lower arc's bounds are 0,12,12,12 and the upper arc's
                    // are 0,0,12,12.
                    int diameter = ((BaseToggleSetStateControl)_subClass).ToggleSetRadius * 2;

                    int x, y, width, height;
                    IThemeHelper.AdjustBorderRect(rect, borderWidth, out x, out y, out width, out height);

                    DrawingPath path = new DrawingPath();
                    path.StartFigure();
                    // The lower arc starts at 90 degrees and sweeps 90, then the next arc runs
                    // from 180 to 270. Together they round the bottom-left and then the top-left
                    // corner.
                    path.AddArc(x, y + height - diameter, diameter, diameter, 90, 90);
                    path.AddArc(x, y, diameter, diameter, 180, 90);
                    // The right edge runs straight from top to bottom, and CloseFigure joins the
                    // bottom edge back to the starting arc.
                    path.AddLine(x + width, y, x + width, y + height);
                    path.CloseFigure();
                    return path;
                }
            }
        }

        /// <summary>
        /// Middle segment: all four corners are square, so it joins flush with the segments on both
        /// sides.
        /// </summary>
        private class ToggleSetRadioMiddleControl : BaseToggleSetStateControl
        {
            public ToggleSetRadioMiddleControl(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Toggle Set - middle", id)
            {
            }

            protected override void SetToggleSetProps()
            {
                base.SetToggleSetProps();
                // The base props run first, then the radius is cleared, so the middle segment
                // keeps the shared colours and gets no corner rounding.
                ToggleSetRadius = 0;
            }

            protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
            {
                switch (themeStateControlClassPart)
                {
                    case ThemeStateControlClassPart.Background: return new MyBackgroundPart(this);

                    default: return base.CreatePart(themeStateControlClassPart);
                }
            }

            protected class MyBackgroundPart : BaseBackgroundPart
            {
                public MyBackgroundPart(ThemeSubClass subClass) : base(subClass)
                {
                }

                protected override DrawingPath GetBorderPath(Rectangle rect, ThemeProp props)
                {
                    int borderWidth = _prop.GetBorderWidth(props);
                    int diameter = ((BaseToggleSetStateControl)_subClass).ToggleSetRadius * 2;

                    int x, y, width, height;
                    IThemeHelper.AdjustBorderRect(rect, borderWidth, out x, out y, out width, out height);

                    DrawingPath path = new DrawingPath();
                    path.StartFigure();
                    // Traces the left edge upward, the top edge, and the right edge downward.
                    // CloseFigure supplies the bottom edge, which makes a plain rectangle.
                    path.AddLine(x, y + height, x, y);
                    path.AddLine(x, y, x + width, y);
                    path.AddLine(x + width, y, x + width, y + height);
                    path.CloseFigure();
                    return path;
                }
            }
        }

        private class ToggleSetRadioRightControl : BaseToggleSetStateControl
        {
            public ToggleSetRadioRightControl(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Toggle Set - right", id)
            {
            }

            protected override ThemePart CreatePart(ThemeStateControlClassPart themeStateControlClassPart)
            {
                switch (themeStateControlClassPart)
                {
                    case ThemeStateControlClassPart.Background: return new MyBackgroundPart(this);

                    default: return base.CreatePart(themeStateControlClassPart);
                }
            }

            /// <summary>
            /// Right segment: mirrors the left one, with rounded corners on the right and a
            /// straight edge on the left.
            /// </summary>
            protected class MyBackgroundPart : BaseBackgroundPart
            {
                public MyBackgroundPart(ThemeSubClass subClass) : base(subClass)
                {
                }

                protected override DrawingPath GetBorderPath(Rectangle rect, ThemeProp props)
                {
                    int borderWidth = _prop.GetBorderWidth(props);
                    int diameter = ((BaseToggleSetStateControl)_subClass).ToggleSetRadius * 2;

                    int x, y, width, height;
                    IThemeHelper.AdjustBorderRect(rect, borderWidth, out x, out y, out width, out height);

                    DrawingPath path = new DrawingPath();
                    path.StartFigure();
                    // The upper arc sweeps from 270 to 360 degrees and the lower arc from 0 to 90.
                    // Both boxes start at x + width - diameter, which is 12 pixels in from the
                    // right edge with the default radius.
                    path.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);
                    path.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);
                    // The left edge runs bottom to top, and CloseFigure joins it back to the start
                    // of the top-right arc.
                    path.AddLine(x, y + height, x, y);
                    path.CloseFigure();
                    return path;
                }
            }
        }
        #endregion
    }
}
