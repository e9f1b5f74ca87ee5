/*
 * A tab atom kept hidden inside a tab bar, which draws its label and symbol through a nested
 * TabSmartSym. The rectangle the bar assigns through TabRect drives CalcRects, which takes the
 * client area from the parent's theme subclass when that subclass is an IThemedTabControl, then
 * sizes the symbol to it. Font and colours are written to both the base atom and the symbol but
 * read from the symbol. Save writes a Tab element holding the version, name, SmartSym, TabVisible
 * and base content, and Load reads those child elements back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Core;
using PelteMex.LWData;
using ProjectSys;
using PelteMex.AppManager;
using PelteMex.Themes;

namespace PelteMex.Atom
{
    /// <summary>
    /// The tab for a page.  As part of a set of pages, makes up the tab bar, which navigates between a group of pages.
    /// </summary>
    public class Tab : AtomOpen
    {
        /// <summary>
        /// Written as the version attribute by Save; Load does not read it.
        /// </summary>
        private readonly string _currentVersion = "1.0";

        #region Member Variables

        private Rectangle _tabRect;
        /// <summary>
        /// Never left null after construction or Load; the Font and colour getters use it without a
        /// check.
        /// </summary>
        private TabSmartSym _smartSymbol;
        /// <summary>
        /// Theme helper for the system window subclass, rebuilt whenever the parent's subclass
        /// changes.
        /// </summary>
        private ThemePropHelper _pagePropHelper;
        private bool _tabVisible = true;

        #endregion

        #region Properties

        /// <summary>
        /// The client or space that this tab takes up on the tab bar.
        /// </summary>
        public Rectangle TabRect
        {
            get
            {
                return _tabRect;
            }
            set
            {
                // Setting the rectangle resizes the symbol immediately.
                _tabRect = value;
                CalcRects();
            }
        }

        public bool TabVisible
        {
            get
            {
                return _tabVisible;
            }
            set
            {
                _tabVisible = value;
                // Only triggers a redraw; the symbol's box is not recomputed.
                Invalidate();
            }
        }

        public override string GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
        {
            if (_smartSymbol != null)
            {
                // Text comes from the symbol whenever there is one.
                return _smartSymbol.GetText(type, includeFormatting, includeCode, includeSpeech);
            }
            else
            {
                return base.GetText(type, includeFormatting, includeCode, includeSpeech);
            }
        }
        public TabSmartSym SmartSymbol { get { return _smartSymbol; } }

        public override FontDescr Font
        {
            get
            {
                return _smartSymbol.Font;
            }
            set
            {
                // The setter keeps the base value and the symbol in step, since the getter reads
                // only the symbol.
                base.Font = value;
                _smartSymbol.Font = value;
            }
        }
        public override Color TextColor
        {
            get
            {
                return _smartSymbol.TextColor;
            }
            set
            {
                base.TextColor = value;
                _smartSymbol.TextColor = value;
            }
        }

        public override Color TextBackgroundColor
        {
            get
            {
                return _smartSymbol.TextBackgroundColor;
            }
            set
            {
                base.TextBackgroundColor = value;
                _smartSymbol.TextBackgroundColor = value;
            }
        }

        /// <summary>
        /// A tab is never treated as sitting in a hidden cell.
        /// </summary>
        public override bool InHiddenCell { get { return false; } }

        #endregion

        public Tab(MainWindow mainWindow)
         : base(mainWindow)
        {
            // The tab itself starts invisible and is able to hold children and be saved.
            Capabilities = Capability.AcceptChildren |
                            Capability.Saveable;
            Visible = false;
            // Built with the still-empty _tabRect, no symbol and no label; CalcRects sizes it
            // later.
            _smartSymbol = new TabSmartSym(this, MainWindow, _tabRect, (SymbolReference)null, (Label)null, SmartSymLayout.LabelRightSymbolLeft);
            _pagePropHelper = new ThemePropHelper(this, MainWindow.Theme, ThemeClassType.Window, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0));
        }

        /// <summary>
        /// Chains to the plain constructor so a default symbol and helper exist before Load
        /// replaces them.
        /// </summary>
        public Tab(MainWindow mainWindow, XPathNavigator node, Boolean bDisplay)
            : this(mainWindow)
        {
            Load(node, bDisplay);
        }

        public static string XmlNode_Object = "Tab";
        public const string XmlNode_TabVisible = "TabVisible";

        #region Method


        public override void ParentSubClassIdChanged()
        {
            // The symbol is notified first, then the helper is rebuilt from TopAtom's theme when
            // there is one, else from the main window's, and the base class runs last.
            _smartSymbol.ParentSubClassIdChanged();
            if (TopAtom != null)
            {
                _pagePropHelper = new ThemePropHelper(this, TopAtom.Theme, ThemeClassType.Window, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0));
            }
            else
            {
                _pagePropHelper = new ThemePropHelper(this, MainWindow.Theme, ThemeClassType.Window, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0));
            }

            base.ParentSubClassIdChanged();
        }

        public override ThemePropHelper GetThemePropHelper()
        {
            return _pagePropHelper;
        }

        public override Boolean Load(XPathNavigator node, Boolean bDisplay)
        {
            // Only direct child elements are read, with names compared ignoring case; unknown
            // elements are skipped.
            XPathNodeIterator childNodes = node.SelectChildren(XPathNodeType.Element);
            while (childNodes.MoveNext())
            {
                if (string.Equals(childNodes.Current.Name, SmartSym.XmlNode_Object, StringComparison.OrdinalIgnoreCase))
                {
                    _smartSymbol = new TabSmartSym(this, _mainWindow, childNodes.Current, bDisplay);
                }
                else if (string.Equals(childNodes.Current.Name, XmlNode_TabVisible, StringComparison.OrdinalIgnoreCase))
                {
                    _tabVisible = TextConverter.Bool(childNodes.Current.GetAttribute(XmlAttr_Value, string.Empty), true);
                }
                else if (string.Equals(childNodes.Current.Name, "atomOpen", StringComparison.OrdinalIgnoreCase))
                {
                    // The base atom's own content is loaded only from an "atomOpen" child element.
                    base.Load(childNodes.Current, bDisplay);
                }
            }
            if (_smartSymbol == null)
            {
                _smartSymbol = new TabSmartSym(this, MainWindow, _tabRect, (SymbolReference)null, (Label)null, SmartSymLayout.LabelRightSymbolLeft);
            }
            // _tabRect is not loaded here, so the symbol box comes from the tab's current
            // rectangle.
            CalcRects();

            return true;
        }

        public override void Save(XmlWriter outputWriter)
        {
            outputWriter.WriteStartElement(XmlNode_Object);
            // Attributes must come before any child element in XmlWriter, so the version and name
            // are written first.
            outputWriter.WriteAttributeString("version", _currentVersion);

            outputWriter.WriteAttributeString(XmlNode_Name, Name);
            _smartSymbol.Save(outputWriter);
            WriteXmlValue(outputWriter, XmlNode_TabVisible, _tabVisible.ToString());

            // Base content is nested inside the Tab element, after the symbol and TabVisible.
            base.Save(outputWriter);

            outputWriter.WriteEndElement();
        }

        public override void IncrementReferences(MpsContext context)
        {
            base.IncrementReferences(context);
            if (_smartSymbol != null)
            {
                // References held by the symbol are counted as well as the atom's own.
                _smartSymbol.IncrementReferences(context);
            }
        }

        public override Capability FilterChildCaps(Atom childAtom, Capability eCapabilities)
        {
            if (!Visible)
            {
                // While the tab is hidden, each child reports HitTestAllFlags instead of its own
                // capabilities; the scripting variant below never filters.
                return Capability.HitTestAllFlags;
            }
            return eCapabilities;
        }

        public override Capability FilterChildCapsForScripting(Atom childAtom, Capability eCapabilities)
        {
            return eCapabilities;
        }

        public override void RecurAddingDesignModeAtoms(ref List<Atom> atoms)
        {
            // Only descendants are collected, each through its own recursion; the tab itself is
            // not added.
            if (HasChildren)
            {
                ReadOnlyCollection<Atom> children = this.Children;
                for (int i = 0; i < children.Count; i++)
                {
                    children[i].RecurAddingDesignModeAtoms(ref atoms);
                }
            }
        }

        protected override bool CanAddChild(Atom child, Type type)
        {
            // Refuses to add the tab's own parent as its child, which would form a cycle.
            if (Parent == child)  // don't allow this
            {
                return false;
            }
            return base.CanAddChild(child, type);
        }

        /// <summary>
        /// Calculates the rectangle the client of the tab can take up.
        /// Also sets the bounding box of the Tab's symbol
        /// </summary>
        private void CalcRects()
        {
            Rectangle rect = _tabRect;

            // The parent's theme subclass sets the client area when it implements
            // IThemedTabControl, and visibility is passed along with the rectangle.
            IThemedTabControl tabBar = Parent != null && Parent.ThemePropHelper != null ? Parent.ThemePropHelper.SubClassId.SubClass as IThemedTabControl : null;
            if (tabBar != null)
            {
                rect = tabBar.GetTabClientRect(rect, IsVisible());
            }
            else
            {
                // Fallback margins of 5 px on the left and right and 10 px at top and bottom:
                // 100x40 at (0,0) becomes 90x20 at (5,10).
                rect.Inflate(-5, -10);
            }

            // With the fallback, a 40 px tall tab gives 20 and is laid out, while a 28 px tab
            // gives 8 and keeps its previous symbol box.
            if (rect.Height < 10)    // hide things if the tabs are too small.
            {
                return;
            }

            // The live image is reset only when the box actually changes.
            if (_smartSymbol.BoundingBox != rect)
            {
                _smartSymbol.BoundingBox = rect;
                _smartSymbol.ResetLiveImage(false);
            }
        }

        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            // A source that is not a Tab is ignored completely, even by the base copy.
            if (!(sourceAtom is Tab))
            {
                return;
            }
            var srcTab = (Tab)sourceAtom;
            base.CopyOrClone(sourceAtom, isCopy, fullCopy);
            // A copy writes into the existing symbol, while a clone replaces the symbol with a
            // clone of the source's.
            if (isCopy)
            {
                _smartSymbol.Copy(srcTab._smartSymbol);
            }
            else
            {
                _smartSymbol = (TabSmartSym)srcTab._smartSymbol.Clone(fullCopy);
            }
            // TabSmartSym.CopyOrClone takes the source's owner, so it is pointed back at this tab
            // here.
            _smartSymbol._owner = this;
            _tabRect = srcTab._tabRect;
            _tabVisible = srcTab._tabVisible;
            CalcRects();
        }

        bool _disposed;

        /// <summary>
        /// The flag is only set; no resources of the tab's own are released beyond what the base
        /// class releases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!_disposed)
            {
                _disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Symbol and label drawn inside a tab, tied to the Tab that owns it.
        /// </summary>
        public class TabSmartSym : SmartSym
        {           // don't have to be a separate class, but I don't expect to implement all the SmartSym methods normally

            /// <summary>
            /// Public so that Tab.CopyOrClone can point a copied symbol back at its new owner.
            /// </summary>
            public Tab _owner;

            protected TabSmartSym(MainWindow mainWindow)
             : base(mainWindow)
            { }

            public TabSmartSym(Tab owner, MainWindow mainWindow, Rectangle rect, SymbolReference symbolRef,
                Label label, SmartSymLayout layout)
             : base(mainWindow)
            {
                _owner = owner;
                Init(rect, symbolRef, null, label, null, layout, null);
            }

            public TabSmartSym(Tab owner, MainWindow mainWindow, XPathNavigator node, Boolean bDisplay)
             : base(mainWindow)
            {
                _owner = owner;
                Load(node, bDisplay);
            }

            public override ThemePropHelper GetThemePropHelper()
            {
                // Takes the theme from the owner's parent, the tab bar, so both the owner and its
                // parent must be set.
                return _owner.Parent.GetThemePropHelper();
            }

            protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
            {
                if (!(sourceAtom is TabSmartSym))
                {
                    return;
                }
                TabSmartSym srcSym = (TabSmartSym)sourceAtom;
                base.CopyOrClone(sourceAtom, isCopy, fullCopy);
                // Takes the source's owner; the owning Tab then replaces it with itself.
                _owner = srcSym._owner;
            }
            public Label GetLabel()
            {
                // Returns the first label, so at least one label must exist.
                return _labels[0];
            }
        }

    }
}
//end of namespace PelteMex.Atom
