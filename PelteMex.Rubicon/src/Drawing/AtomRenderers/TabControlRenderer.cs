/*
 * Renders a tab control along one of two paths. When the theme has no ThemedTabControl subclass,
 * or that subclass draws with parts, DrawTabs builds the body, the tab strip and one part per tab
 * from theme parts. Otherwise DrawThemedControlTabs lets the themed control draw all the chrome in
 * one pass and adds each tab's smart symbol separately. Both paths fill a TabControlRenderData
 * that CompleteDraw hands on, and both use TabControlSmartSymRenderHelper for the symbols.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;


namespace PelteMex.Rubicon.Drawing.AtomRenderers
{
    internal class TabControlRenderer : AtomOpenRenderer<Atom.TabControl>
    {
        private readonly Atom.TabControl _atom;

        public TabControlRenderer(Atom.TabControl atom) : base(atom)
        {
            _atom = atom;
        }

        protected override void OnDraw(AtomDC dc)
        {
            TabControlRenderData renderData;
            var themedTabControl = _atom.ThemePropHelper.SubClassId.SubClass as ThemedTabControl;
            // A missing themed subclass falls back to the parts path, so a control with a plain
            // theme still draws.
            if (themedTabControl == null || themedTabControl.UsesPartsToDraw)
            {
                renderData = DrawTabs(dc);

            }
            else
            {
                renderData = DrawThemedControlTabs(dc, themedTabControl);
            }

            CompleteDraw(dc, renderData);
        }

        /// <summary>
        /// Returns no shapes for an empty body rectangle; otherwise it returns the BODY part in the
        /// disabled or normal state, following the control's Enabled flag.
        /// </summary>
        private List<IDrawShape> DrawBackground(AtomDC dc)
        {
            var rect = _atom.GetBodyRect();
            return rect.IsEmpty == true ? new List<IDrawShape>() :
                ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper, (int)ThemedTabControl.Parts.BODY, rect,
                    !_atom.Enabled ? ControlState.csDisabled : ControlState.csNormal);
        }

        private TabControlRenderData DrawTabs(AtomDC dc)
        {
            var tabCtrlRenderData = new TabControlRenderData
            {
                ControlBackground = DrawBackground(dc),
            };
            // With a zero tab height only the body is drawn; TabRect, TabBackground and TabShapes
            // stay unset.
            if(_atom.TabHeight == 0)
            {
                return tabCtrlRenderData;
            }

            tabCtrlRenderData.TabRect = _atom.GetTabRect();
            tabCtrlRenderData.TabBackground = DrawTabBackground(dc, tabCtrlRenderData.TabRect);
            tabCtrlRenderData.TabShapes = new List<TabRenderShapeData>();
            var activeTab = _atom.GetActiveTab();
            // Inactive tabs are collected in child order and the active tab is appended after the
            // loop, so when there is an active tab it is last in TabShapes; non-Tab children are
            // skipped.
            for (var i = 0; i < _atom.Children.Count; i ++)
            {
                var tab = _atom.Children[i] as Atom.Tab;
                if(tab != null && tab != activeTab)
                {
                    tabCtrlRenderData.TabShapes.Add(DrawTab(dc, tab));
                }
            }

            if(activeTab != null)
            {
                tabCtrlRenderData.TabShapes.Add(DrawTab(dc, activeTab));
            }
            return tabCtrlRenderData;
        }

        private List<IDrawShape> DrawTabBackground(AtomDC dc, Rectangle tabRect)
        {
            return ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper, (int)ThemedTabControl.Parts.TABBODY, tabRect,
                ControlState.csNormal);
        }

        private TabRenderShapeData DrawTab(AtomDC dc, Atom.Tab tab)
        {
            var renderShapesData = new TabRenderShapeData();
            // A visible tab counts as selected. On a disabled control, a visible tab gets
            // csDisabled + 4 and the others plain csDisabled.
            ControlState tabState = tab.Visible ? ControlState.csSelected : ControlState.csNormal;
            if (!_atom.Enabled)
            {
                tabState = tab.Visible ? ControlState.csDisabled + 4 : ControlState.csDisabled;
            }
            // The part follows the tab's position in TabPageCollection: with three tabs, index 0
            // uses TABLEFT, index 1 TABMIDDLE and index 2 TABRIGHT. A single tab takes TABLEFT
            // because the first test wins.
            var tabIndex = _atom.TabPageCollection.IndexOf(tab);
            if (tabIndex == 0)
            {
                renderShapesData.TabDrawShapes = ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper, (int)ThemedTabControl.Parts.TABLEFT,
                    tab.TabRect, tabState);
            }
            else if (tabIndex == _atom.Children.Count - 1)
            {
                renderShapesData.TabDrawShapes = ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper, (int)ThemedTabControl.Parts.TABRIGHT,
                    tab.TabRect, tabState);
            }
            else
            {
                renderShapesData.TabDrawShapes = ThemePropHelperRenderer.DrawPart(_atom.ThemePropHelper, (int)ThemedTabControl.Parts.TABMIDDLE,
                    tab.TabRect, tabState);
            }

            // Every drawn tab also carries its smart symbol data, with TabSpaceSymbolRect set from
            // the symbol's bounding box even when the helper left it unset.
            var tabSmartSymbolRenderer = new TabControlSmartSymRenderHelper(tab.SmartSymbol);
            var smartSymRenderData = tabSmartSymbolRenderer.DrawTabSmartSym(dc);
            smartSymRenderData.TabSpaceSymbolRect = tab.SmartSymbol.BoundingBox;
            renderShapesData.TabSmartSymbol = smartSymRenderData;
            return renderShapesData;
        }

        private TabControlRenderData DrawThemedControlTabs(AtomDC dc, ThemedTabControl themedTabControl)
        {
            // In the themed path, the first TabShapes entry holds all the chrome the themed
            // control draws from the body rect, the tab rects and the active index;
            // ControlBackground, TabRect and TabBackground are left unset.
            var tabControlRenderData = new TabControlRenderData();
            if(tabControlRenderData.TabShapes == null)
            {
                tabControlRenderData.TabShapes = new List<TabRenderShapeData>();
            }
            TabRenderShapeData renderShapeData = new TabRenderShapeData();
            var activeIndex = _atom.GetActiveTabIndex();
            var tabRects = _atom.GetTabRects();
            renderShapeData.TabDrawShapes = DrawWithoutParts(themedTabControl, _atom.ThemePropHelper, _atom.GetBodyRect(), tabRects, activeIndex);
            tabControlRenderData.TabShapes.Add(renderShapeData);

            // Each Tab child then adds an entry carrying only its smart symbol and no
            // TabDrawShapes, so the list holds one chrome entry followed by one entry per tab.
            for(int i = 0; i < _atom.Children.Count ; i ++ )
            {
                var tab = _atom.Children[i] as Atom.Tab;
                if(tab != null)
                {
                    var tabSmartSymRenderer = new TabControlSmartSymRenderHelper(tab.SmartSymbol);
                    var smartSymRenderData = tabSmartSymRenderer.DrawTabSmartSym(dc);
                    smartSymRenderData.TabSpaceSymbolRect = tab.SmartSymbol.BoundingBox;

                    var tabRenderData = new TabRenderShapeData
                    {
                        TabSmartSymbol = smartSymRenderData
                    };

                    tabControlRenderData.TabShapes.Add(tabRenderData);
                }
            }

            return tabControlRenderData;
        }

        /// <summary>
        /// Records the themed control's drawing into a fresh ShapeDrawer and returns the shapes it
        /// collected, so the themed path also ends up as shape data.
        /// </summary>
        private static List<IDrawShape> DrawWithoutParts(ThemedTabControl themedTabControl, ThemePropHelper helper, Rectangle bodyRect, Rectangle[] tabRects, int activeIndex)
        {
            var drawer = new ShapeDrawer();
            themedTabControl.DrawWithoutParts(drawer, helper, bodyRect, tabRects, activeIndex);
            return drawer.GetShapeData();
        }
    }
}
