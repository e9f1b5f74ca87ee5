/*
 * Registers three tab-control sub-classes: two FancyTabControl instances that differ only in
 * colour, and one PlainTabControl. Each class answers the base control's queries for tab metrics,
 * tab client rects, tab scanning rects and the body client rect. Each returns no parts and reports
 * UsesPartsToDraw as false. FancyTabControl supplies DrawWithoutParts, which paints a stack of
 * filled paths where each later layer covers the earlier ones except where it is inset: the outer
 * silhouette, the inner border, a gradient band joined to the active tab, a curved inactive-colour
 * band, the inactive tabs, and finally highlight strokes. Border width and radius come from an
 * Override field when that field is 0 or more, and otherwise from the VividTheme or the class's
 * own properties. All three instances share VividTheme.FancyTabProps as their prop set.
 */
using System;
using System.Drawing;
using Common.Base.DataTypes;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;

namespace PelteMex.Rubicon.RubiconThemes
{
    public class VividTabControlClass : ThemeTabControlClass
    {
        public VividTabControlClass(Theme theme)
            : base(theme)
        {
            var fancyTabControl = new FancyTabControl(this, new ThemeSubClassId(ThemeSubClassGroup.DefaultGroup, 0));
            // Alpha 148 makes the outer border a translucent black.
            fancyTabControl.OuterBorderColor = Color.FromArgb(148, Color.Black);
            fancyTabControl.InnerBorderColor = Color.White;
            // The gradient start and end colours are equal, so the vertical gradient on the active
            // band draws as one flat colour.
            fancyTabControl.ActiveTabColor = Color.FromArgb(255, 255, 255, 20);
            fancyTabControl.ActiveTabGradientColor = Color.FromArgb(255, 255, 255, 20);
            fancyTabControl.InactiveTabColor = Color.FromArgb(255, 255, 205, 20);
            fancyTabControl.HighlightColor = Color.FromArgb(255, 255, 200, 0);
            AddSubClass(fancyTabControl);

            fancyTabControl = new FancyTabControl(this, new ThemeSubClassId(ThemeSubClassGroup.DefaultGroup, 1));
            fancyTabControl.OuterBorderColor = Color.FromArgb(148, Color.Black);
            fancyTabControl.InnerBorderColor = Color.White;
            fancyTabControl.ActiveTabColor = Color.FromArgb(255, 90, 205, 255);
            fancyTabControl.ActiveTabGradientColor = Color.FromArgb(255, 90, 205, 255);
            fancyTabControl.InactiveTabColor = Color.FromArgb(255, 0, 160, 255);
            fancyTabControl.HighlightColor = Color.FromArgb(255, 5, 155, 215);
            AddSubClass(fancyTabControl);

            var plainTabControl = new PlainTabControl(this, new ThemeSubClassId(ThemeSubClassGroup.DefaultGroup, 2));
            AddSubClass(plainTabControl);
        }

        private class FancyTabControl : ThemedTabControl
        {
            public Color OuterBorderColor { get; set; }
            public Color InnerBorderColor { get; set; }
            public Color ActiveTabColor { get; set; }
            public Color ActiveTabGradientColor { get; set; }
            public Color InactiveTabColor { get; set; }
            public Color HighlightColor { get; set; }

            /// <summary>
            /// A value of -1 means the override is off. Any value of 0 or more, including 0,
            /// replaces the theme value in every geometry and drawing method.
            /// </summary>
            public int OverrideBorderRadius = -1;
            public int OverrideBorderWidth = -1;

            public FancyTabControl(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Default Tab Control", id)
            {
                // The cast requires _theme to be a VividTheme; any other theme throws an
                // InvalidCastException here.
                _prop = ((VividTheme)_theme).FancyTabProps;
            }

            protected FancyTabControl(ThemeClass themeClass, string name, ThemeSubClassId id)
                : base(themeClass, name, id)
            {
                _prop = ((VividTheme)_theme).FancyTabProps;
            }

            public override int GetTabMetric(ThemedTabControlMetrics controlMetric)
            {
                switch (controlMetric)
                {
                    case ThemedTabControlMetrics.OverlapCorner:      return 0;
                    // This value comes from FancyTabProps.BorderWidth, not from FancyBorderWidth
                    // or OverrideBorderWidth, so the overrides do not change it.
                    case ThemedTabControlMetrics.ActiveTabExtension: return ((VividTheme)_theme).FancyTabProps.BorderWidth;
                    case ThemedTabControlMetrics.ScanHeight:         return 60;
                    case ThemedTabControlMetrics.TabSpacing:         return 2;
                    default:                                         return 0;
                }
            }

            public override Rectangle GetTabScanningRect(Rectangle tabRect, bool isActive)
            {
                if (isActive)
                    return tabRect;

                // Inactive tabs grow downward by the border width. For example, a tab with Y 0 and
                // Height 30 and a border width of 8 becomes Height 38. The active tab's rect is
                // returned unchanged.
                var borderWidth = OverrideBorderWidth >= 0
                    ? OverrideBorderWidth
                    : ((VividTheme)_theme).FancyBorderWidth;

                tabRect.Height += borderWidth;
                return tabRect;
            }

            public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
            {
                if (rectType == ThemeRect.BodyClientRect)
                {
                    var borderRadius = OverrideBorderRadius >= 0
                        ? OverrideBorderRadius
                        : ((VividTheme)_theme).TabRadius;

                    var borderWidth = OverrideBorderWidth >= 0
                        ? OverrideBorderWidth
                        : ((VividTheme)_theme).FancyBorderWidth;

                    int activeExtension = GetTabMetric(ThemedTabControlMetrics.ActiveTabExtension);
                    // For example, radius 10 and width 4 give an inset of max(5, 4) = 5. With an
                    // active extension of 6, the third side value becomes 6 and the other three
                    // stay 5.
                    int inset = Math.Max(borderRadius / 2, borderWidth);
                    return ThemeHelper.InsetRect(rect, inset, inset, Math.Max(inset, activeExtension), inset);
                }
                return rect;
            }

            public override Rectangle GetTabClientRect(Rectangle tabRect, bool isActive)
            {
                var borderRadius = OverrideBorderRadius >= 0
                    ? OverrideBorderRadius
                    : ((VividTheme)_theme).TabRadius;

                var borderWidth = OverrideBorderWidth >= 0
                    ? OverrideBorderWidth
                    : ((VividTheme)_theme).FancyBorderWidth;

                int activeExtension = GetTabMetric(ThemedTabControlMetrics.ActiveTabExtension);
                // Adds 5 pixels beyond the body inset. Only the active tab also takes the active
                // extension on the last side; inactive tabs pass 0 there. For example, radius 10
                // and width 4 give an inset of 10.
                int inset = Math.Max(borderRadius / 2, borderWidth) + 5;
                return ThemeHelper.InsetRect(tabRect, inset, inset, inset, isActive ? activeExtension : 0);
            }

            #region Shape Drawing

            protected override ThemePart CreatePart(ThemedTabControlPart themedTabControlPart)
            {
                return null;
            }

            public override bool UsesPartsToDraw
            {
                get { return false; }
            }

            /// <summary>
            /// Builds one closed outline of the body with all tabs on its top edge. It starts at
            /// the top-left corner arc, runs along the top to each tab in turn, goes round each
            /// tab's shape, then adds the top-right, bottom-right and bottom-left arcs. The radius
            /// is capped at a third of the body's smaller side, with a floor of 1. A 90×30 body
            /// caps the radius at 10, and a 2×2 body caps it at 1. activeTabIndex does not affect
            /// the path.
            /// </summary>
            public static DrawingPath CreateFootprint(Rectangle bodyRect, Rectangle[] tabRects, int activeTabIndex,
                int borderRadius, int borderWidth)
            {
                // Adjust border radius to accommodate the case when original hardcoded border radius is
                // the same (DE22376). While adjusting the border radius, make sure the radius is not too big
                int minDimension = Math.Min(bodyRect.Width / 3, bodyRect.Height / 3);
                if (minDimension < 1)
                {
                    minDimension = 1;
                }
                if (borderRadius > minDimension)
                {
                    borderRadius = minDimension;
                }

                int x;
                int y;
                int width;
                int height;
                IThemeHelper.AdjustBorderRect(bodyRect, borderWidth, out x, out y, out width, out height);

                var footprint = new DrawingPath();
                footprint.StartFigure();

                int arcDim = borderRadius * 2;
                footprint.AddArc(x, y, arcDim, arcDim, 180.0f, 90.0f);

                PointF topStart = new PointF(x + borderRadius, y);
                for (int i = 0; i < tabRects.Length; i++)
                {
                    Rectangle r = tabRects[i];
                    // The tab's height is changed so its bottom lies exactly on the top edge y, in
                    // either direction. For example, Bottom 20 and y 22 add 2 to the height.
                    if (r.Bottom != y)
                        r.Height += (y - r.Bottom);

                    var tabShape = ThemeHelper.TabShape(r, borderRadius, borderWidth);
                    var tabBounds = tabShape.GetBounds();

                    // The segments are chained in array order, each starting at the right edge of
                    // the previous tab. The outline therefore follows the top edge only when
                    // tabRects is ordered left to right.
                    footprint.AddLine(topStart.X, topStart.Y, tabBounds.X, y);
                    footprint.AddPath(tabShape);
                    footprint.AddLine(tabBounds.Right, tabBounds.Bottom, tabBounds.Right, y);
                    topStart = new PointF(tabBounds.Right, y);
                }

                // The remaining three corners follow in turn. CloseFigure joins the bottom-left
                // arc back to the start of the first arc.
                footprint.AddArc(x + width - arcDim, y, arcDim, arcDim, 270.0f, 90.0f);
                footprint.AddArc(x + width - arcDim, y + height - arcDim, arcDim, arcDim, 0.0f, 90.0f);
                footprint.AddArc(x, y + height - arcDim, arcDim, arcDim, 90.0f, 90.0f);
                footprint.CloseFigure();

                return footprint;
            }

            /// <summary>
            /// Builds a region whose top edge is a Bezier curve running from a point on the left
            /// side down to the top-right corner, with rounded bottom corners. For example, with Y
            /// 100, Height 54 and a ratio of 0.9259259, the left end starts (int)(54 × 0.074) = 4
            /// pixels lower, at 104. The inner control points sit at 1/4 and 3/4 of the width.
            /// </summary>
            public static DrawingPath CreateBottomBodyRegion(Rectangle rect, int borderRadius, float leftToRightHeightRatio)
            {
                int arc = 2 * borderRadius;
                float xLeft = rect.Left;
                float xRight = rect.Right;
                float yLeft = rect.Y + (int)(rect.Height * (1 - leftToRightHeightRatio));
                float yTop = rect.Top;
                float yBtm = rect.Bottom;
                float yInterp = yLeft - yTop;
                float xInterp = (xRight - xLeft) / 4;

                // With yInterp 4 and Y 100, the control points fall at y 93 and 96, above the
                // rect's top, so the curve bows upward between its ends.
                PointF[] ctrlPoints = new PointF[] {
                    new PointF(xLeft, yLeft),
                    new PointF(xLeft + (xInterp*1), rect.Y - (1.75f*yInterp)), // "-" sign (instead of a
                    new PointF(xLeft + (xInterp*3), rect.Y - (1.00f*yInterp)), // "+") is intentional.
                    new PointF(xRight, yTop)
                };

                DrawingPath footprint = new DrawingPath();
                footprint.StartFigure();
                footprint.AddLine(xLeft, yBtm - arc, xLeft, yLeft);      // left edge
                footprint.AddBezier(ctrlPoints[0], ctrlPoints[1], ctrlPoints[2], ctrlPoints[3]);
                footprint.AddArc(xRight - arc, yBtm - arc, arc, arc, 0, 90); // right edge
                footprint.AddArc(xLeft, yBtm - arc, arc, arc, 90, 90);       // bottom edge
                footprint.CloseFigure();
                return footprint;
            }

            /// <summary>
            /// Returns two open stroke paths. The first runs up the body's left side, round its
            /// top-left corner, along the top to the active tab, up the tab's left side, round its
            /// corner and across its top. The second continues the body's top edge from borderWidth
            /// past the tab's right edge to the body's right side. The radius is clamped against
            /// the body size in the same way as in CreateFootprint.
            /// </summary>
            public static DrawingPath[] CreateHighlights(Rectangle bodyRect, Rectangle activeTabRect, int borderRadius,
                int borderWidth)
            {
                var highlights = new DrawingPath[2];

                // Adjust border radius to accommodate the case when original hardcoded border radius is
                // the same (DE22376). While adjusting the border radius, make sure the radius is not too big
                int minDimension = Math.Min(bodyRect.Width / 3, bodyRect.Height / 3);
                if (minDimension < 1)
                {
                    minDimension = 1;
                }
                if (borderRadius > minDimension)
                {
                    borderRadius = minDimension;
                }

                int arc = borderRadius * 2;
                highlights[0] = new DrawingPath();
                highlights[0].AddLine(bodyRect.Left, bodyRect.Bottom, bodyRect.Left, bodyRect.Top + borderRadius);
                highlights[0].AddArc(bodyRect.Left, bodyRect.Top, arc, arc, 180, 90);
                highlights[0].AddLine(bodyRect.Left + borderRadius, bodyRect.Top, activeTabRect.Left, bodyRect.Top);
                highlights[0].AddLine(activeTabRect.Left, bodyRect.Top, activeTabRect.Left, activeTabRect.Top + borderRadius);
                highlights[0].AddArc(activeTabRect.Left, activeTabRect.Top, arc, arc, 180, 90);
                highlights[0].AddLine(activeTabRect.Left + borderRadius, activeTabRect.Top, activeTabRect.Right, activeTabRect.Top);

                highlights[1] = new DrawingPath();
                highlights[1].AddLine(activeTabRect.Right + borderWidth, bodyRect.Top, bodyRect.Right, bodyRect.Top);
                return highlights;
            }

            public override void DrawWithoutParts(ShapeDrawer drawer, ThemeProp props, Rectangle bodyRect, Rectangle[] tabRects,
                int activeTabIndex)
            {
                VividTheme vividTheme = (VividTheme)_theme;

                int borderWidth = OverrideBorderWidth >= 0
                    ? OverrideBorderWidth
                    : vividTheme.FancyBorderWidth;

                // The total border width is split into an outer part capped at 6, an inner part of
                // at most 2, and the remainder as spacing. A width of 10 gives 6, 2 and 2; a width
                // of 4 gives 4, 0 and 0, so the inner border appears only for widths above 6.
                int outerBorderWidth = Math.Max(Math.Min(borderWidth, 6), 0);
                int innerBorderWidth = Math.Max(Math.Min(2, borderWidth - outerBorderWidth), 0);
                int spaceInBetween = Math.Max(borderWidth - (outerBorderWidth + innerBorderWidth), 0);
                int borderRadius = OverrideBorderRadius >= 0
                    ? OverrideBorderRadius
                    : vividTheme.TabRadius;
                // The inner radii shrink to stay concentric with the outer outline. Radius 12 with
                // spacing 2 and inner width 2 gives 10, and then 10 - 1 = 9 for the tab radius.
                int innerBorderRadius = borderRadius - (spaceInBetween + innerBorderWidth) / 2;
                int innerTabBorderRadius = innerBorderRadius - innerBorderWidth / 2;

                // The first layer is the full silhouette of the body and every tab, filled with
                // the outer colour.
                DrawingPath footprint = CreateFootprint(bodyRect, tabRects, activeTabIndex, borderRadius, 0);
                ThemeHelper.DrawShape(drawer, footprint, new Brush(OuterBorderColor), null);

                // The second layer is inset by the spacing and includes only the active tab, so
                // the inactive tabs keep only the outer-colour fill until the loop below repaints
                // them. The single-element array is why index 0 is passed as the active tab.
                Rectangle innerBodyRect = ThemeHelper.InsetRect(bodyRect, spaceInBetween);
                Rectangle innerActiveTabRect = ThemeHelper.InsetRect(tabRects[activeTabIndex], spaceInBetween);
                footprint = CreateFootprint(innerBodyRect, new[] { innerActiveTabRect }, 0, innerBorderRadius, 0);
                ThemeHelper.DrawShape(drawer, footprint, new Brush(InnerBorderColor), null);

                // Insetting again by the inner border width leaves a ring of inner colour this
                // wide around the next layer.
                innerBodyRect = ThemeHelper.InsetRect(innerBodyRect, innerBorderWidth);
                innerActiveTabRect = ThemeHelper.InsetRect(innerActiveTabRect, innerBorderWidth);
                var activeRect = innerBodyRect;
                const float ActiveTabHeightRatio = 0.375f;
                // The band joined to the active tab covers 37.5% of the inner body height plus the
                // tab radius, capped at the full height. A height of 200 with radius 9 gives 75 +
                // 9 = 84.
                activeRect.Height = (int)(activeRect.Height * ActiveTabHeightRatio);
                activeRect.Height += innerTabBorderRadius;
                if (activeRect.Height > innerBodyRect.Height)
                    activeRect.Height = innerBodyRect.Height;
                footprint = CreateFootprint(activeRect, new[] { innerActiveTabRect }, 0, innerTabBorderRadius, 0);
                // The brush is sized to the footprint's bounds, so the gradient spans both the
                // band and the active tab.
                ThemeHelper.DrawShape(drawer, footprint,
                                      ThemeHelper.CreateBrush(Rectangle.Round(footprint.GetBounds()), ThemeGradient.VerticalGradient, ActiveTabColor, ActiveTabGradientColor), null);

                var inactiveTabHeight = innerBodyRect;
                // The lower band starts 32.5% down the inner body. A height of 200 gives an offset
                // of 65, so it starts at Y + 65 with Height 135. It overlaps the active band and
                // is painted over it.
                int topOffset = (int)(0.325f * inactiveTabHeight.Height);
                inactiveTabHeight.Y += topOffset;
                inactiveTabHeight.Height -= topOffset;


                const float LeftToRightHeightRatio = 0.9259259f;
                footprint = CreateBottomBodyRegion(inactiveTabHeight, innerTabBorderRadius, LeftToRightHeightRatio);
                // The pen is transparent with a width of 1, so the shape draws as a fill only.
                ThemeHelper.DrawShape(drawer, footprint, new Brush(InactiveTabColor), new Pen(Color.Transparent, 1, ThemeLineStyle.Solid));

                for (int i = 0; i < tabRects.Length; i++)
                {
                    if (i != activeTabIndex)
                    {
                        // Each inactive tab is inset by the spacing on three sides. Its height
                        // grows by 1 plus the spacing so that it reaches into the body layers
                        // drawn earlier, and it is filled with the inner colour.
                        var tabRect = ThemeHelper.InsetRect(tabRects[i], spaceInBetween, spaceInBetween, spaceInBetween, 0);
                        ++tabRect.Height;
                        tabRect.Height += spaceInBetween;
                        footprint = ThemeHelper.TabShape(tabRect, innerBorderRadius, 0);
                        ThemeHelper.DrawShape(drawer, footprint, new Brush(InnerBorderColor), null);

                        // The extra pixel is removed before the second inset and added back
                        // afterwards. The inner-colour ring this leaves is innerBorderWidth wide,
                        // and the inactive fill goes inside it.
                        --tabRect.Height;
                        tabRect = ThemeHelper.InsetRect(tabRect, innerBorderWidth, innerBorderWidth, innerBorderWidth, 0);
                        ++tabRect.Height;
                        tabRect.Height += innerBorderWidth;
                        footprint = ThemeHelper.TabShape(tabRect, innerTabBorderRadius, 0);
                        ThemeHelper.DrawShape(drawer, footprint, new Brush(InactiveTabColor), null);
                    }
                }

                // The highlights sit inside the border layers. With spacing 2, inner 2 and outer
                // 6, the inset is 2 + 2 + 3 = 7. The highlight radius is 9 - 3 = 6, and both rects
                // then grow by 3 in width and height.
                int activeTabInset = spaceInBetween + innerBorderWidth + outerBorderWidth / 2;
                int highlightRadius = innerTabBorderRadius - outerBorderWidth / 2;
                Rectangle innerBodyBounds = ThemeHelper.InsetRect(bodyRect, activeTabInset);
                innerBodyBounds.Height += innerBorderWidth + 1;
                innerBodyBounds.Width += innerBorderWidth + 1;
                Rectangle innerActivetabRect = ThemeHelper.InsetRect(tabRects[activeTabIndex], activeTabInset);
                innerActivetabRect.Height += innerBorderWidth + 1;
                innerActivetabRect.Width += innerBorderWidth + 1;
                // CreateHighlights clamps highlightRadius against innerBodyBounds. The strokes are
                // drawn with a pen that is outerBorderWidth wide.
                DrawingPath[] highlights = CreateHighlights(innerBodyBounds, innerActivetabRect, highlightRadius,
                                                            outerBorderWidth);
                var highlightPen = new Pen(HighlightColor, outerBorderWidth, ThemeLineStyle.Solid);
                for (int i = 0; i < highlights.Length; i++)
                {
                    ThemeHelper.DrawShape(drawer, highlights[i], null, highlightPen);
                }
            }

            #endregion
        }

        private class PlainTabControl : ThemedTabControl
        {
            public Color OuterBorderColor { get; set; }
            public Color InnerBorderColor { get; set; }
            public Color ActiveTabColor { get; set; }
            public Color InactiveTabColor { get; set; }
            public int OuterBorderWidth { get; set; }
            public int InnerBorderWidth { get; set; }
            /// <summary>
            /// With the defaults, 1 + 3 gives 4.
            /// </summary>
            public int TotalBorderWidth
            {
                get { return InnerBorderWidth + OuterBorderWidth; }
            }
            public int BorderRadius { get; set; }

            public int OverrideBorderRadius = -1;
            public int OverrideBorderWidth = -1;

            public PlainTabControl(ThemeClass themeClass, ThemeSubClassId id)
                : base(themeClass, "Plain Tab Control", id)
            {
                _prop = ((VividTheme)_theme).FancyTabProps;
                OuterBorderColor = Color.FromArgb(255, 110, 110, 110);
                InnerBorderColor = Color.White;
                ActiveTabColor = Color.FromArgb(255, 134, 170, 220);
                InactiveTabColor = Color.FromArgb(255, 120, 155, 200);
                OuterBorderWidth = 1;
                InnerBorderWidth = 3;
                BorderRadius = 5;
            }

            public override int GetTabMetric(ThemedTabControlMetrics controlMetric)
            {
                switch (controlMetric)
                {
                    case ThemedTabControlMetrics.OverlapCorner: return 0;
                    case ThemedTabControlMetrics.ActiveTabExtension: return ((VividTheme)_theme).FancyTabProps.BorderWidth;
                    // The scan height is 10, against 60 in FancyTabControl.
                    case ThemedTabControlMetrics.ScanHeight: return 10;
                    case ThemedTabControlMetrics.TabSpacing: return 2;
                    default: return 0;
                }
            }

            public override Rectangle GetTabClientRect(Rectangle tabRect, bool isActive)
            {
                var borderRadius = OverrideBorderRadius >= 0
                    ? OverrideBorderRadius
                    : BorderRadius;

                var borderWidth = OverrideBorderWidth >= 0
                    ? OverrideBorderWidth
                    : TotalBorderWidth;

                int activeExtension = GetTabMetric(ThemedTabControlMetrics.ActiveTabExtension);
                // The tab client inset uses this class's own BorderRadius and TotalBorderWidth.
                // The defaults 5 and 4 give max(2, 4) + 5 = 9.
                int inset = Math.Max(borderRadius / 2, borderWidth) + 5;
                return ThemeHelper.InsetRect(tabRect, inset, inset, inset, isActive ? activeExtension : 0);
            }

            public override Rectangle GetTabScanningRect(Rectangle tabRect, bool isActive)
            {
                if (isActive)
                    return tabRect;

                var borderWidth = OverrideBorderWidth >= 0
                    ? OverrideBorderWidth
                    : TotalBorderWidth;

                // Inactive tabs grow downward by TotalBorderWidth, which is 4 by default.
                tabRect.Height += borderWidth;
                return tabRect;
            }

            public override Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props)
            {
                if (rectType == ThemeRect.BodyClientRect)
                {
                    // Unlike the tab rects, the body client rect reads the VividTheme's TabRadius
                    // and FancyBorderWidth, just as FancyTabControl does.
                    var borderRadius = OverrideBorderRadius >= 0
                    ? OverrideBorderRadius
                    : ((VividTheme)_theme).TabRadius;

                    var borderWidth = OverrideBorderWidth >= 0
                        ? OverrideBorderWidth
                        : ((VividTheme)_theme).FancyBorderWidth;

                    int activeExtension = GetTabMetric(ThemedTabControlMetrics.ActiveTabExtension);
                    int inset = Math.Max(borderRadius / 2, borderWidth);
                    return ThemeHelper.InsetRect(rect, inset, inset, Math.Max(inset, activeExtension), inset);
                }
                return rect;
            }

            #region Shape Drawing

            /// <summary>
            /// Returns no parts, which matches UsesPartsToDraw reporting false.
            /// </summary>
            protected override ThemePart CreatePart(ThemedTabControlPart themedTabControlPart)
            {
                return null;
            }

            public override bool UsesPartsToDraw
            {
                get { return false; }
            }
            #endregion
        }

    }
}
