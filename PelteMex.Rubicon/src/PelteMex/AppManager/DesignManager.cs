/*
 * Holds design-mode state: one DesignTool per DesignToolType, the clipboard, selection type,
 * default tool, and grid, ruler and spray settings. The constructor first creates a tool for every
 * enum value. Load then fills the tools from an embedded XML resource and reads preferences from
 * LWDataManager.DesignSettings. After that, two op types are forced and the shape tools are
 * rebuilt from the Button tool. The public grid and ruler setters repaint every open window, and
 * SaveUserSettings writes the preferences back to the same settings store.
 */
namespace PelteMex.AppManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.XPath;

    using PelteMex.Atom;
    using PelteMex.Core;
    using PelteMex.LWData;
    using PelteMex.Rubicon.AppManager;
    using PelteMex.Themes;

    public class DesignManager
    {
        public static int CopyPasteOffset = 10;

        private const string keyDesignMode = "DesignMode";

        private const string keyUserPrefs = "UserPrefs";

        private const string keyToolGroups = "ToolGroups";

        private const string keyTool = "Tool";

        private const string keyselectionType = "selectionType";

        private const string keyCurrentTool = "currentTool";

        private const string keyDefaultTool = "defaultTool";

        private const string keyRevertToSelectorTool = "revertToSelectorTool";

        private const string keyGridVisible = "GridVisible";

        private const string keyGridSnap = "SnapToGrid";

        private const string keyGridSize = "GridSpacing";

        private const string keySpraySpacing = "SpraySpacing";

        private const string keyRulersVisible = "ShowRulers";

        private const string keyRulerUnitType = "DisplayUnits";

        private const string keyGroup = "group";

        private const string keyParent = "parent";

        private const string keyOp = "op";

        private const string keyName = "name";

        private const string keyDescription = "description";

        private const string keyIcon = "icon";

        private const string keyRepeatable = "repeatable";

        private const string keyDraggable = "draggable";

        private const string keyIsPowerUser = "isPowerUser";

        private const string keyDefault = "default";

        private const string keyAtomChanged = "atomChanged";

        private const string keyToolAtom = "ToolAtom";

        private const string keyClass = "class";

        private const string keyKey = "key";

        private const string keyValue = "value";

        private const string keyHighlight = "highlight";

        private const string keyType = "type";

        private const string keyVersion = "version";

        private const string keyAddToContentPane = "addtocontentpane";

        private const string keyAuthor = "author";

        private const string keyDateCreated = "dateCreated";

        /// <summary>
        /// Gets one entry per DesignToolType in the constructor, so LoadTool and GenerateShapeTools
        /// can index it by any enum value.
        /// </summary>
        private readonly Dictionary<DesignToolType, DesignTool> _toolList;

        /// <summary>
        /// Each item's atom belongs to this list: both ClipboardClear overloads dispose the atom
        /// before removing the item.
        /// </summary>
        private readonly List<ClipboardItem> _clipboardList;

        private DesignToolType _defaultTool;

        private readonly IAppMngr _appMngr;

        protected SelectionType _selectionType;

        public Dictionary<DesignToolType, DesignTool> ToolList => _toolList;

        public DesignToolType DefaultTool
        {
            get => _defaultTool;

            set => _defaultTool = value;
        }

        public SelectionType SelectionType => _selectionType;

        public bool RevertToSelectorTool
        {
            get;
            set;
        }

        public List<ClipboardItem> ClipboardList => _clipboardList;

        public AtomStyle ClipboardStyle
        {
            get;
            set;
        }

        /// <summary>
        /// These protected backing properties skip the repaint done by the public setters; the load
        /// code writes to them directly.
        /// </summary>
        protected UnitType _rulerUnitType
        {
            get;
            set;
        }

        protected bool _gridVisible
        {
            get;
            set;
        }

        protected bool _gridSnap
        {
            get;
            set;
        }

        protected int _gridSize
        {
            get;
            set;
        }

        /// <summary>
        /// A null OpenWindows collection is treated as having no windows.
        /// </summary>
        public void InvalidateOpenWindows()
        {
            if (_appMngr.AppUI.OpenWindows == null)
            {
                return;
            }

            foreach (var wnd in _appMngr.AppUI.OpenWindows)
            {
                wnd.MainWindow.Invalidate();
            }
        }

        public bool GridVisible
        {
            get => _gridVisible;
            set
            {
                _gridVisible = value;
                InvalidateOpenWindows();
            }
        }

        public bool GridSnap
        {
            get => _gridSnap;
            set => _gridSnap = value;
        }

        public int GridSize
        {
            get => _gridSize;
            set
            {
                // Clamps the value to 1..300 before storing it: 0 becomes 1, 500 becomes 300, 25
                // stays 25.
                if (value < 1)
                {
                    value = 1;
                }

                if (value > 300)
                {
                    value = 300;
                }

                _gridSize = value;
                InvalidateOpenWindows();
            }
        }

        protected bool _rulersVisible
        {
            get;
            set;
        }

        public bool RulersVisible
        {
            get => _rulersVisible;
            set
            {
                _rulersVisible = value;
                InvalidateOpenWindows();
            }
        }

        public UnitType RulerUnitType
        {
            get => _rulerUnitType;
            set
            {
                _rulerUnitType = value;
                InvalidateOpenWindows();
            }
        }

        /// <summary>
        /// The spray spacing lives in static fields on UiArrayOp, so every DesignManager instance
        /// reads and writes the same values.
        /// </summary>
        public int SprayToolSpacingX
        {
            get => UiArrayOp.SpraySpacingX;
            set => UiArrayOp.SpraySpacingX = value;
        }

        public int SprayToolSpacingY
        {
            get => UiArrayOp.SpraySpacingY;
            set => UiArrayOp.SpraySpacingY = value;
        }

        public DesignManager(IAppMngr appMngr)
        {
            // These defaults match the fallbacks used in LoadPrefsFromSettings, which runs below
            // and overwrites them.
            _selectionType = SelectionType.Crossing;
            RevertToSelectorTool = true;
            _appMngr = appMngr;
            _defaultTool = DesignToolType.Selector;
            _toolList = new Dictionary<DesignToolType, DesignTool>();
            _clipboardList = new List<ClipboardItem>();
            // Every tool must exist before Load, because LoadTool looks tools up with the indexer,
            // which throws for a missing key.
            foreach (DesignToolType type in Enum.GetValues(typeof(DesignToolType)))
            {
                _toolList.Add(type, new DesignTool(type));
            }

            // The order matters. The XML is read first. Next, the two op types are forced,
            // whatever the XML said. Last, the shape tools copy the Button tool as the XML
            // configured it.
            Load();
            _toolList[DesignToolType.SymbolTool].OpType = DesignOpType.GenericPlacement;
            _toolList[DesignToolType.Gadget].OpType = DesignOpType.GenericPlacement;
            GenerateShapeTools();
        }

        /// <summary>
        /// Uses reflection over the DesignToolType fields, keeping only those that carry a
        /// ShapeToolAttribute. The compiler's value__ field has no such attribute, so it is
        /// filtered out before GetValue(null) is called. For each match, the constructor-made entry
        /// is replaced with a copy of the Button tool's definition, class, key, op and repeat
        /// settings. The copy is marked neither default nor power-user, and it gets a hook that
        /// sets the created Button's Shape.
        /// </summary>
        private void GenerateShapeTools()
        {
            var buttonTool = _toolList[DesignToolType.Button];
            var dict = typeof(DesignToolType)
                .GetFields()
                .Select(f => new { ShapeType = f.GetCustomAttribute<ShapeToolAttribute>()?.ShapeType, f })
                .Where(x => x.ShapeType.HasValue)
                .Select(x => new { ShapeType = x.ShapeType.Value, ToolType = (DesignToolType)x.f.GetValue(null) });
            foreach (var shapeTool in dict)
            {
                _toolList[shapeTool.ToolType] = new DesignTool(shapeTool.ToolType)
                {
                    AtomDefinition = buttonTool.AtomDefinition,
                    IsRepeatable = buttonTool.IsRepeatable,
                    Class = buttonTool.Class,
                    IsDefaultTool = false,
                    IsPowerUser = false,
                    Key = buttonTool.Key,
                    OpType = buttonTool.OpType,
                    ConfigureCreatedAtom = atom =>
                    {
                        if (atom is Button button)
                        {
                            button.Shape = (ThemeEnumRef<ShapeType>)shapeTool.ShapeType;
                        }
                    }
                };
            }
        }

        public bool ClipboardCanPaste()
        {
            return _clipboardList.Count > 0;
        }

        public void ClipboardClear()
        {
            for (var i = 0; i < _clipboardList.Count; i++)
            {
                // Disposes each atom before the list is emptied.
                _clipboardList[i].Atom.Dispose();
            }

            _clipboardList.Clear();
        }

        /// <summary>
        /// A null window does nothing. Otherwise, only items whose atom belongs to that window are
        /// disposed and removed.
        /// </summary>
        public void ClipboardClear(MainWindow mainWnd)
        {
            if (mainWnd == null)
            {
                return;
            }

            // Walks backwards so that removing an item does not shift the indices still to be
            // visited.
            for (var i = _clipboardList.Count - 1; i >= 0; i--)
            {
                if (_clipboardList[i].Atom.MainWindow == mainWnd)
                {
                    _clipboardList[i].Atom.Dispose();
                    _clipboardList.Remove(_clipboardList[i]);
                }
            }
        }

        public void Load()
        {
            LoadConfigFile();
            LoadPrefsFromSettings();
        }

        /// <summary>
        /// Reads DesignToolConfig.xml from the assembly's embedded resources. A missing resource,
        /// bad XML or a bad tool entry raises an exception, which is caught here. The method then
        /// returns false, keeping the tools that were already loaded and the constructor defaults
        /// for the rest; Load does not look at the result.
        /// </summary>
        private bool LoadConfigFile()
        {
            try
            {
                using (TextReader reader = new StreamReader(
                    GetType().Assembly.GetManifestResourceStream(
                        "PelteMex.Rubicon.Design.DesignToolConfig.xml")))
                {
                    var doc = new XPathDocument(reader);
                    var navigator = doc.CreateNavigator();
                    // Picks the DesignMode root element; when it is absent the node is null and
                    // Load(node) returns at once.
                    var node = (XPathNavigator)navigator.SelectSingleNode(keyDesignMode);
                    Load(node);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        protected void Load(IXPathNavigable nodeNavigable)
        {
            if (nodeNavigable == null)
            {
                return;
            }

            // Only direct child elements named Tool, compared case-insensitively, are passed to
            // LoadTool; any other element is skipped.
            var nodeIterator = nodeNavigable.CreateNavigator().SelectChildren(XPathNodeType.Element);
            while (nodeIterator.MoveNext())
            {
                var elementNav = nodeIterator.Current;
                if (string.Equals(elementNav.Name, keyTool, StringComparison.OrdinalIgnoreCase))
                {
                    LoadTool(elementNav);
                }
            }
        }

        public void LoadPrefsFromSettings()
        {
            // The stored value must exactly match a SelectionType name to be used; anything else
            // falls back to Crossing.
            var toolString = LWDataManager.DesignSettings.GetString(keyselectionType, "Crossing");
            if (Enum.IsDefined(typeof(SelectionType), toolString))
            {
                _selectionType = (SelectionType)Enum.Parse(typeof(SelectionType), toolString);
            }
            else
            {
                _selectionType = SelectionType.Crossing;
            }
            
            toolString = LWDataManager.DesignSettings.GetString(keyDefaultTool, "Selector");
            if (Enum.IsDefined(typeof(DesignToolType), toolString))
            {
                _defaultTool = (DesignToolType)Enum.Parse(typeof(DesignToolType), toolString);
            }
            else
            {
                _defaultTool = DesignToolType.Selector;
            }

            RevertToSelectorTool = LWDataManager.DesignSettings.GetBoolean(keyRevertToSelectorTool, true);
            _gridVisible = LWDataManager.DesignSettings.GetBoolean(keyGridVisible, false);
            _gridSnap = LWDataManager.DesignSettings.GetBoolean(keyGridSnap, false);
            // The grid size is stored as read, without the 1..300 clamp; the clamp is applied
            // again in SaveUserSettings.
            _gridSize = LWDataManager.DesignSettings.GetInteger(keyGridSize, 5);
            // One stored spacing sets both spray axes.
            var spraySpacing = LWDataManager.DesignSettings.GetInteger(keySpraySpacing, 5);
            UiArrayOp.SpraySpacingX = spraySpacing;
            UiArrayOp.SpraySpacingY = spraySpacing;
            _rulersVisible = LWDataManager.DesignSettings.GetBoolean(keyRulersVisible, false);
            // Has no default: when the key is missing or the text does not parse as a UnitType,
            // the current _rulerUnitType is kept.
            var str = LWDataManager.DesignSettings.GetString(keyRulerUnitType);
            if (str != null && Enum.TryParse(str, out UnitType result))
            {
                _rulerUnitType = result;
            }
        }

        protected void LoadTool(IXPathNavigable nodeNavigable)
        {
            // Before the first MoveNext, the iterator's Current points at the Tool element itself.
            // The value attribute naming the tool type is therefore read from that element.
            // Enum.Parse throws for an unknown name.
            var nodeIterator = nodeNavigable.CreateNavigator().SelectChildren(XPathNodeType.Element);
            var toolType = (DesignToolType)Enum.Parse(
                typeof(DesignToolType), nodeIterator.Current.GetAttribute(keyValue, string.Empty));
            var tool = _toolList[toolType];
            while (nodeIterator.MoveNext())
            {
                var elementNav = nodeIterator.Current;
                var nodeName = elementNav.Name;
                var value = elementNav.GetAttribute(keyValue, string.Empty);
                // Child names are matched case-insensitively and unknown names are ignored;
                // malformed op or boolean values throw out to LoadConfigFile.
                if (string.Equals(nodeName, keyOp, StringComparison.OrdinalIgnoreCase))
                {
                    tool.OpType = (DesignOpType)Enum.Parse(typeof(DesignOpType), value);
                }
                else if (string.Equals(nodeName, keyRepeatable, StringComparison.OrdinalIgnoreCase))
                {
                    tool.IsRepeatable = bool.Parse(value);
                }
                else if (string.Equals(nodeName, keyIsPowerUser, StringComparison.OrdinalIgnoreCase))
                {
                    tool.IsPowerUser = bool.Parse(value);
                }
                else if (string.Equals(nodeName, keyDefault, StringComparison.OrdinalIgnoreCase))
                {
                    tool.IsDefaultTool = bool.Parse(value);
                }
                else if (string.Equals(nodeName, keyToolAtom, StringComparison.OrdinalIgnoreCase))
                {
                    LoadToolAtom(elementNav, tool);
                }
            }
        }

        protected void LoadToolAtom(IXPathNavigable nodeNavigable, DesignTool tool)
        {
            var elementNav = nodeNavigable.CreateNavigator();
            // Class and Key are assigned even when the method returns early, so an empty key still
            // overwrites the tool's earlier Key.
            tool.Class = elementNav.GetAttribute(keyClass, string.Empty);
            tool.Key = elementNav.GetAttribute(keyKey, string.Empty);
            if (tool.Class.Length == 0 || tool.Key.Length == 0)
            {
                return;
            }

            // The key is used as an XPath relative to the ToolAtom element, and the outer XML of
            // the matching node becomes the tool's atom definition.
            var node = elementNav.SelectSingleNode(tool.Key);
            if (node == null)
            {
                return;
            }

            tool.AtomDefinition = node.OuterXml;
        }

        public void SaveUserSettings()
        {
            if (LWDataManager.DesignSettings is null)
            {
                return;
            }

            LWDataManager.DesignSettings.SetString(keyselectionType, _selectionType.ToString());
            // DynamicSelector is never persisted. It is stored as Selector, and the in-memory
            // default changes to Selector as well.
            if (_defaultTool == DesignToolType.DynamicSelector)
            {
                _defaultTool = DesignToolType.Selector;
            }

            LWDataManager.DesignSettings.SetString(keyDefaultTool, _defaultTool.ToString());
            LWDataManager.DesignSettings.SetBoolean(keyRevertToSelectorTool, RevertToSelectorTool);
            LWDataManager.DesignSettings.SetBoolean(keyGridVisible, _gridVisible);
            LWDataManager.DesignSettings.SetBoolean(keyGridSnap, _gridSnap);
            // Applies the same 1..300 clamp as the GridSize setter, for values loaded from
            // settings that skipped that setter; this also changes the in-memory value.
            if (_gridSize < 1)
            {
                _gridSize = 1;
            }

            if (_gridSize > 300)
            {
                _gridSize = 300;
            }

            LWDataManager.DesignSettings.SetInteger(keyGridSize, _gridSize);
            // Only the X spacing is saved; on load it is applied to both axes, so a different Y
            // spacing is not kept.
            LWDataManager.DesignSettings.SetInteger(keySpraySpacing, UiArrayOp.SpraySpacingX);
            LWDataManager.DesignSettings.SetBoolean(keyRulersVisible, _rulersVisible);
            LWDataManager.DesignSettings.SetString(keyRulerUnitType, _rulerUnitType.ToString());
        }
    }
}
