using System;
using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes
{
    /// <summary>
    /// The parts of a tab control subclass: the body, the tab row and the tabs by place.
    /// </summary>
    public enum ThemedTabControlPart
    {
        BODY,
        TABBODY,
        TABLEFT,
        TABMIDDLE,
        TABRIGHT,
        TABSEL
    }

    public enum ThemedTabControlMetrics
    {
        OverlapCorner,
        ActiveTabExtension,
        ScanHeight,
        TabSpacing
    }

    /// <summary>
    /// Base of the tab control subclasses: one part per ThemedTabControlPart, and the sizes the
    /// tab control lays its tabs out by.
    /// </summary>
    public class ThemedTabControl : ThemeSubClass, IThemedTabControl
    {
        /// <summary>
        /// The renderers' names for the parts, the same numbers as ThemedTabControlPart.
        /// </summary>
        public new enum Parts
        {
            BODY = ThemedTabControlPart.BODY,
            TABBODY = ThemedTabControlPart.TABBODY,
            TABLEFT = ThemedTabControlPart.TABLEFT,
            TABMIDDLE = ThemedTabControlPart.TABMIDDLE,
            TABRIGHT = ThemedTabControlPart.TABRIGHT,
            TABSEL = ThemedTabControlPart.TABSEL
        }

        public ThemedTabControl(ThemeClass themeClass, string name, ThemeSubClassId id)
            : base(themeClass, name, id)
        {
            foreach (ThemedTabControlPart part in Enum.GetValues(typeof(ThemedTabControlPart)))
                _partList.Add(CreatePart(part));
        }

        protected virtual ThemePart CreatePart(ThemedTabControlPart themedTabControlPart)
        {
            return new ThemePart(this, themedTabControlPart.ToString());
        }

        /// <summary>
        /// False where the subclass draws the whole control at once in DrawWithoutParts.
        /// </summary>
        public virtual bool UsesPartsToDraw
        {
            get { return true; }
        }

        public virtual int GetTabMetric(ThemedTabControlMetrics controlMetric)
        {
            switch (controlMetric)
            {
                case ThemedTabControlMetrics.ActiveTabExtension: return _prop.BorderWidth;
                case ThemedTabControlMetrics.ScanHeight: return 10;
                case ThemedTabControlMetrics.TabSpacing: return 2;
                default: return 0;
            }
        }

        /// <summary>
        /// The tab's rectangle less 5 at the sides and 10 at top and bottom.
        /// </summary>
        public virtual Rectangle GetTabClientRect(Rectangle tabRect, bool isActive)
        {
            return Rectangle.Inflate(tabRect, -5, -10);
        }

        public virtual Rectangle GetTabScanningRect(Rectangle tabRect, bool isActive)
        {
            return tabRect;
        }

        /// <summary>
        /// Draws the body, then each tab: the active one as the selected tab, the others by their
        /// place in the row.
        /// </summary>
        public virtual void DrawWithoutParts(ShapeDrawer drawer, ThemeProp props, Rectangle bodyRect, Rectangle[] tabRects,
            int activeTabIndex)
        {
            DrawPart(drawer, (int)ThemedTabControlPart.BODY, bodyRect, props, ControlState.Normal);
            for (int i = 0; i < tabRects.Length; i++)
            {
                ThemedTabControlPart part = i == activeTabIndex ? ThemedTabControlPart.TABSEL
                    : i == 0 ? ThemedTabControlPart.TABLEFT
                    : i == tabRects.Length - 1 ? ThemedTabControlPart.TABRIGHT
                    : ThemedTabControlPart.TABMIDDLE;
                DrawPart(drawer, (int)part, tabRects[i], props, i == activeTabIndex ? ControlState.csSelected : ControlState.Normal);
            }
        }
    }
}
