/*
 * Holds one board page: a record for the project-manager entry, a flag for whether the page lives
 * in the project manager or in a standalone file, and the load, save, reload and theme logic built
 * on both. The static helpers create, open, copy, import and export pages and finish by passing
 * them to AddPage, which puts the record into a project and then calls Save. Save and Reload act
 * only after OpenPage, LoadFile, AddPage, NewPage or SaveAsFile has set a known location. A page
 * can also be shown as a popup or awaited as a modal dialog. ShowDialog returns a task that
 * completes with the stored DialogReturn when ModalEnded fires for this page, and Dispose cancels
 * the task if it is still pending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.AppManager;
using PelteMex.Themes;
using PelteMex.LWData;
using PelteMex.AseCore.Engine;

using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using AtlasCore.Base.RubiconRefactorInterfaces;

using Common.NetStandard.RubiconInterface;
using MainWindowMode = PelteMex.Atom.ApplicationMode;
using System.Linq;
using System.Threading.Tasks;

namespace PelteMex.Atom
{
    public class Page : AtomOpen
    {
        /// <summary>
        /// Alpha 192 of 255 makes the overlay about three-quarters opaque. ShowPopup() and
        /// ShowDialog() use it when the caller gives no color.
        /// </summary>
        public static System.Drawing.Color DefaultPopupOverlayColor = System.Drawing.Color.FromArgb(192, 32, 46, 57);
        /// <summary>
        /// Element name that Save writes and that XmlNode_ObjectProp reports. When Load is given a
        /// popup or wrapper node, it steps down into the child with this name first. The field is
        /// public, static and not readonly, so it can be reassigned for all pages.
        /// </summary>
        public static string XmlNode_Object = "page";

        protected const int _pageLabelMargin = 5;
        /// <summary>
        /// Written as the version attribute on every page element that Save produces.
        /// </summary>
        private readonly string _currentVersion = "1.0";

        /// <summary>
        /// Set to true by ShowPopup and never cleared in this class. CloseImpl uses it to decide
        /// whether to remove the page from the main window's popup list and whether to default the
        /// result to Cancel.
        /// </summary>
        private bool _openAsPopup;
        /// <summary>
        /// The value the ShowDialog task completes with. CloseImpl sets it, or a derived class sets
        /// it through the protected setter, before ModalEnded is handled.
        /// </summary>
        private DialogReturn _dialogReturn;
        /// <summary>
        /// Replaced by OpenPage, LoadFile, SaveAsFile, CopyOrClone and both NewPage paths, and set
        /// to null by Dispose. While it is null, PageId is -1, Properties and GetFullPath return
        /// null, GetRefPath returns an empty string and Rename always fails.
        /// </summary>
        private ProjectSys.MpsPage _pageRec;
        private PageLocation _pageLocation;
        /// <summary>
        /// Meaningful only while the location is File. Save() and Reload() pass it to the
        /// file-based Save and Load overloads.
        /// </summary>
        private string _fileName;
        /// <summary>
        /// Not null only while a ShowDialog call is waiting for its result. The ModalEnded handler
        /// sets it back to null after completing it, and PendingDialogResult reports whether it is
        /// set.
        /// </summary>
        private TaskCompletionSource<PelteMex.Interfaces.DialogReturn> _modalTcs;
        private bool _disposed;

        /// <summary>
        /// None is an alias of Unknown, so the two compare equal. Save() and Reload() both return
        /// false for that value.
        /// </summary>
        public enum PageLocation
        {
            Unknown = 0,
            ProjectManager = 1,
            File = 2,
            None = Unknown,
        }

        /// <summary>
        /// Looks the record up by id and builds its metadata from the record alone. No Page is
        /// constructed and no children are loaded.
        /// </summary>
        public static PageMetaInfo LoadPageProperties(MainWindow mainWindow, int pageId)
        {
            ProjectSys.MpsPage pageRec = mainWindow.ProjectContext.GetPage(pageId);
            return PageMetaInfo.Load(pageRec);
        }

        #region * fields and properties
        public ProjectSys.MpsPage PageRecord
        {
            get { return _pageRec; }
        }
        public override string XmlNode_ObjectProp
        {
            get { return XmlNode_Object; }
        }
        public override string FriendlyObjectName
        {
            get { return "Page"; }
        }

        /// <summary>
        /// PageOpen and PageClose are always supported. Design, Reconfigure and Localize are added
        /// together and only for power users. The six target events are added only when the
        /// inherited _isTarget flag is set.
        /// </summary>
        public override ScriptEventType SupportedEventTypes
        {
            get
            {
                ScriptEventType mask = ScriptEventType.PageOpen | ScriptEventType.PageClose;
                bool addDesignMask = false;
                bool addReconfigureMask = false;
                bool addLocalizeMask = false;

                if (LWDataManager.IsPowerUser)
                {
                    addDesignMask = true;
                    addReconfigureMask = true;
                    addLocalizeMask = true;
                }
                if (addDesignMask)
                {
                    mask |= ScriptEventType.Design;
                }
                if (addReconfigureMask)
                {
                    mask |= ScriptEventType.Reconfigure;
                }
                if (addLocalizeMask)
                {
                    mask |= ScriptEventType.Localize;
                }
                if (_isTarget)
                {
                    mask |= ScriptEventType.TargetStart | ScriptEventType.TargetEnter | ScriptEventType.TargetLeave | ScriptEventType.TargetAdd | ScriptEventType.TargetRemove | ScriptEventType.TargetCancel;
                }

                return mask;
            }
        }

        /// <summary>
        /// The record's name takes priority, and _name is used only when there is no record or the
        /// record has no name. The setter goes through Rename, so an assignment has no effect when
        /// there is no record or the record refuses the name.
        /// </summary>
        public override string Name
        {
            get
            {
                if ((_pageRec != null) && (_pageRec.Name != null))
                    return _pageRec.Name;

                return _name;
            }
            set
            {
                Rename(value);
            }
        }
        /// <summary>
        /// The client rectangle moved by the page position. For example, Position (100,50) with
        /// ClientRect (5,5,200,100) gives (105,55,200,100).
        /// </summary>
        public override Rectangle OcclusionRect
        {
            get
            {
                Rectangle cr = ClientRect;
                return new Rectangle(this.Position.X + cr.X, this.Position.Y + cr.Y, cr.Width, cr.Height);
            }
        }
        public virtual string DefaultName
        {
            get { return "New Page"; }
        }
        public int PageId
        {
            get { return (_pageRec == null) ? -1 : _pageRec.RecordID; }
        }
        /// <summary>
        /// Location of the page: in Manager or File
        /// </summary>
        public PageLocation Location
        {
            get { return _pageLocation; }
        }
        /// <summary>
        /// FileName of this page if <see cref="PageLocation"/> is File
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
        }
        public bool OpenAsPopup
        {
            get { return _openAsPopup; }
        }
        public DialogReturn DialogReturn
        {
            get { return _dialogReturn; }
            protected set { _dialogReturn = value; }
        }
        /// <summary>
        /// Reads the normal-state symbol id of the background image, or null when there is none.
        /// The setter builds a new AtomImage from the id, which replaces the previous image object
        /// and any settings it carried.
        /// </summary>
        public override string PropertySymbol
        {
            get
            {
                if (_bkgImage == null)
                    return null;
                else
                    return _bkgImage.GetSymbolId(AtomImageType.Normal);
            }
            set
            {
                _bkgImage = new AtomImage(value, MainWindow.MediaManager);
            }
        }
        /// <summary>
        /// Null when the page has no record. Save stamps modification data here and writes the list
        /// only for file pages.
        /// </summary>
        public ProjectSys.ContentPropertyList Properties
        {
            get { return (_pageRec == null) ? null : _pageRec.Properties; }
        }
        /// <summary>
        /// Save() and Reload() clear this flag after they succeed. Nothing in this class sets it to
        /// true.
        /// </summary>
        public bool IsDirty
        {
            get;
            set;
        }
        public bool AlwaysSave
        {
            get;
            set;
        }
        /// <summary>
        /// Always true here. It is virtual so that derived page types can return a different value.
        /// </summary>
        public virtual bool UseCaching
        {
            get { return true; }
        }
        #endregion

        /// <summary>
        /// Searches the children for a Video atom each time it is read; nothing is cached.
        /// </summary>
        public Video VideoBox
        {
            get { return (Video)ChildFind(null, typeof(Video), true, false); }
        }

        #region - Property definitions
        /// <summary>
        /// The sequence is produced lazily, so IsPowerUser is checked when a caller iterates it,
        /// not when the method is called. The order is fixed: background, events, colors, border,
        /// optional data binding, group properties, client margin, then the power-user scroll and
        /// swipe entries.
        /// </summary>
        public override IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
        {
            yield return new AtomPropertyDef("BkgImage", AtomPropertyType.BkgImage); //<Property Name="BkgImage" Type="BkgImage"/>
            yield return new AtomPropertyDef("BkgImageWrap", AtomPropertyType.BkgImageWrap); //<Property Name="BkgImageWrap" Type="BkgImageWrap"/>

            yield return new AtomPropertyDef("Events", AtomPropertyType.Events); //<Property Name="Events" Type="Events"/>
            yield return new AtomPropertyDef("BgColor", AtomPropertyType.BgColor); //<Property Name="BgColor" Type="BgColor"/>
            yield return new AtomPropertyDef("BgGradient", AtomPropertyType.BgGradient); //<Property Name="Gradient" Type="BgGradient"/>
            yield return new AtomPropertyDef("BgGradientColor", AtomPropertyType.BgGradientColor); //<Property Name="GradientColor" Type="BgGradientColor"/>

            yield return new AtomPropertyDef("BorderColor", AtomPropertyType.BorderColor); //<Property Name="BorderColor" Type="BorderColor"/>
            yield return new AtomPropertyDef("BorderWidth", AtomPropertyType.BorderWidth); //<Property Name="BorderWidth" Type="BorderWidth"/>
            yield return new AtomPropertyDef("BorderStyle", AtomPropertyType.BorderStyle); //<Property Name="BorderStyle" Type="BorderStyle"/>
            if (LWDataManager.IsPowerUser)
            {
                yield return new AtomPropertyDef(XmlNode_DataBinding, AtomPropertyType.Generic); //<Property Name="DataBinding" Type="Generic"/>
            }

            foreach (AtomPropertyDef prop in GetGroupProps())
            {
                yield return prop;
            }

            yield return new AtomPropertyDef(XmlNode_ClientMargin, AtomPropertyType.ClientMargin); //<Property Name="ClientMargin" Type="ClientMargin"/>

            if (LWDataManager.IsPowerUser)
            {
                yield return new AtomPropertyDef("HostOverrideSwipeStyle", AtomPropertyType.Generic); //<Property Name="HostOverrideSwipeStyle" Type="Generic"/>
                yield return new AtomPropertyDef("HostOverrideScrollVisibility", AtomPropertyType.Generic); //<Property Name="HostOverrideScrollVisibility" Type="Generic"/>
                yield return new AtomPropertyDef("HostOverrideScrollSize", AtomPropertyType.Generic); //<Property Name="HostOverrideScrollSize" Type="Generic"/>
                yield return new AtomPropertyDef("Scrollable", AtomPropertyType.Generic); //<Property Name="Scrollable" Type="Generic"/>
                yield return new AtomPropertyDef("SwipeStyle", AtomPropertyType.Generic); //<Property Name="SwipeStyle" Type="Generic"/>
                yield return new AtomPropertyDef("ScrollVisibility", AtomPropertyType.Generic); //<Property Name="ScrollVisibility" Type="Generic"/>
            }
        }
        #endregion

        /// <summary>
        /// Pages are themed as windows.
        /// </summary>
        public override PelteMex.Themes.ThemeClassType ClassType
        {
            get { return ThemeClassType.Window; }
        }

        /// <summary>
        /// Both constructors call this right after creating the record. Because the location starts
        /// as Unknown, a fresh page cannot Save or Reload until a location is assigned.
        /// </summary>
        private void Init()
        {
            // override the default property values assigned in AddProperties
            _pageLocation = PageLocation.Unknown;
            _targetScanType = AtomTargetScanType.Disable;
            Capabilities = Capability.Editable | Capability.Modifiable | Capability.AcceptChildren | Capability.Saveable;
        }

        /// <summary>
        /// Guid.Empty means the page has no theme of its own and follows its record's theme, or the
        /// project theme through OnProjectThemeChanged. It is set by Load from the themeID element,
        /// by the Theme setter and by CopyOrClone.
        /// </summary>
        private Guid _overrideThemeId = Guid.Empty;

        #region * ctors and initializers
        /// <summary>
        /// Starts with a new record that has no parent, so Rename and Properties have something to
        /// act on before the page is added to a project.
        /// </summary>
        public Page(MainWindow mainWindow)
            : base(mainWindow)
        {
            _pageRec = new ProjectSys.MpsPage(null);
            Init();
        }

        /// <summary>
        /// Creates the record and runs Init before Load, so the location is Unknown during this
        /// load and any properties element in the XML is skipped.
        /// </summary>
        public Page(MainWindow mainWindow, XPathNavigator node, bool bDisplay)
            : base(mainWindow)
        {
            _pageRec = new ProjectSys.MpsPage(null);
            Init();
            Load(node, bDisplay);
        }
        #endregion

        #region - Dispose Pattern implementation
        /// <summary>
        /// call Dispose when we're through with an object. Dispose tells the system to clean up 
        /// the unmanaged resources before re-allocating them for use by other objects. Note that
        /// after a call to dispose, many objects are no longer valid. See method Description.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first on every call. The _disposed flag ensures the
            // pending dialog task is handled at most once. TrySetCanceled completes that task as
            // canceled only if nothing has completed it yet; otherwise it has no effect.
            base.Dispose(disposing);
            if (!_disposed)
            {
                if (disposing)
                {
                    _modalTcs?.TrySetCanceled();
                }

                _disposed = true;
            }
            // Runs on every call, including repeated ones, so the page has no record after any
            // Dispose.
            _pageRec = null;
        }
        #endregion

        #region - Public Methods
        public string GetFullPath()
        {
            if (_pageRec == null)
            {
                return null;
            }
            return _pageRec.GetFullPathName();
        }

        /// <summary>
        /// _name changes only when the record accepts the new name. A false result leaves both
        /// names as they were.
        /// </summary>
        public bool Rename(string newName)
        {
            if ((_pageRec != null) && _pageRec.Rename(newName))
            {
                _name = newName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Override of base class to keep up to date with file system name changes
        /// </summary>
        public override string GetRefPath()
        {
            if (PageRecord == null)
            {
                return "";
            }
            return PageRecord.GetRefPath();
        }

        /// <summary>
        /// A source that is not a Page is ignored entirely, and even the base copy is skipped. When
        /// isCopy is true, both pages share the same record object. Otherwise the record's
        /// NewCopyOrClone builds a separate one. Without fullCopy, this page keeps its own
        /// location, file name and dirty and always-save flags.
        /// </summary>
        protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
        {
            Page source = sourceAtom as Page;
            if (source == null)
            {
                return;
            }

            base.CopyOrClone(sourceAtom, isCopy, fullCopy);

            if (isCopy)
            {
                _pageRec = source._pageRec;
            }
            else
            {
                _pageRec = (ProjectSys.MpsPage)source._pageRec.NewCopyOrClone(isCopy);
            }

            _overrideThemeId = source._overrideThemeId;

            if (fullCopy)
            {
                _pageLocation = source._pageLocation;
                _fileName = source._fileName;
                IsDirty = source.IsDirty;
                AlwaysSave = source.AlwaysSave;
            }
        }
        #endregion

        #region - Public Load/Save Methods
        /// <summary>
        /// Names are compared ignoring case, and an element that appears more than once overwrites
        /// the earlier value. A properties element is read only for file pages, matching Save,
        /// which writes the list only for that location. The page's own content element is handed
        /// to base.Load.
        /// </summary>
        public override bool Load(XPathNavigator node, bool bDisplay)
        {
            string themeStr = null;

            // Doesn't seem to be used for Page but just in case...
            if (string.Equals(node.Name, "popup", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(node.Name, keyDynamicWrapper, StringComparison.OrdinalIgnoreCase))
            {
                // Unwraps a popup node or a dynamic wrapper node so that the loop below reads the
                // children of the page element itself.
                node = node.SelectSingleNode(XmlNode_Object);
            }

            SymbolReference bkgndSymbol = null;
            XPathNodeIterator iter = node.SelectChildren(XPathNodeType.Element);
            while (iter.MoveNext())
            {
                if (string.Equals(iter.Current.Name, "stretchbackgroundimg", StringComparison.OrdinalIgnoreCase))
                {
                    // deprecated 
                    XmlConvert.ToBoolean(iter.Current.GetAttribute(XmlAttr_Value, String.Empty)); 
                }
                else if (string.Equals(iter.Current.Name, "symRef", StringComparison.OrdinalIgnoreCase))
                {
                    // The deprecated backgroundSymbol element writes the same variable, so
                    // whichever of the two comes last in the XML is used.
                    bkgndSymbol = new SymbolReference(iter.Current, MainWindow.MediaManager);
                }
                else if (Location == PageLocation.File && 
                    string.Equals(iter.Current.Name, "properties", StringComparison.OrdinalIgnoreCase))
                {
                    Properties.Load(iter.Current);
                }
                else if (string.Equals(iter.Current.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))  //<Contents XmlType="Derived" />
                {
                    base.Load(iter.Current, bDisplay);
                }
                else if (string.Equals(iter.Current.Name, "themeID", StringComparison.OrdinalIgnoreCase))
                {
                    themeStr = iter.Current.GetAttribute(XmlAttr_Value, String.Empty);
                }
                else if (string.Equals(iter.Current.Name, "backgroundSymbol", StringComparison.OrdinalIgnoreCase))
                {
                    // deprecated
                    bkgndSymbol = new SymbolReference(iter.Current.GetAttribute(XmlAttr_Value, string.Empty), 0, MainWindow.MediaManager);
                }
            }

            // A symbol found while loading replaces any existing background image with a new,
            // stretched one that shows this symbol in its normal state.
            if (bkgndSymbol != null)
            {
                _bkgImage = new AtomImage();
                _bkgImage.SetSymbolRef(AtomImageType.Normal, bkgndSymbol);
                _bkgImage.ImageWrap = AtomImageWrap.Stretch;
            }

            // Reset before parsing so that a page without a themeID element follows its record's
            // theme. A text that is not a valid GUID makes the Guid constructor throw; the
            // exception is caught and the id stays Empty.
            _overrideThemeId = Guid.Empty;
            if (!string.IsNullOrEmpty(themeStr))
            {
                try
                {
                    _overrideThemeId = new Guid(themeStr);
                }
                catch
                {
                    // ignore invalid theme GUID
                }
            }

            // The LiveTheme setter applies the theme through base.Theme and then calls
            // ParentSubClassIdChanged. The explicit call after it repeats that notification.
            LiveTheme = GetTheme();
            ParentSubClassIdChanged();

            return true;
        }

        /// <summary>
        /// Stamps the modification date, user and host product into the properties on every save,
        /// even for project pages, where the list is not written into this XML.
        /// DateTime.Now.ToString uses the current culture's format.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Object);
            writer.WriteAttributeString("version", _currentVersion);
            writer.WriteAttributeString(XmlNode_Name, Name);

            if (Properties != null)
            {
                Properties[ProjectSys.ContentPropertyList.Type.ModifiedAt] = DateTime.Now.ToString();
                Properties[ProjectSys.ContentPropertyList.Type.ModifiedBy] = UserIdentity.GetName();

                if (AppMngr != null)
                {
                    Properties[ProjectSys.ContentPropertyList.Type.ModifiedWith] = AppMngr.HostProduct.ToString();
                }
            }

            if (Properties != null && Location == PageLocation.File)
            {
                Properties.Save(writer);
            }


            // Always written. With no override it holds the text of Guid.Empty, which Load parses
            // back to Empty, so the page keeps following its record's theme.
            Atom.WriteXmlValue(writer, "themeID", _overrideThemeId.ToString());

            // _enabled is forced to true only while base.Save runs and is restored afterwards, so
            // the page's live enabled state does not change.
            bool bOldEnabled = _enabled;
            _enabled = true;
            base.Save(writer); // save generic object stuff
            _enabled = bOldEnabled;

            writer.WriteEndElement();
        }

        /// <summary>
        /// Assigning null removes the override and resolves the theme again through GetTheme.
        /// Assigning a theme stores its UniqueID as the override. Reading returns LiveTheme.
        /// </summary>
        public override ITheme Theme
        {
            get { return LiveTheme; }
            set
            {
                ITheme newTheme = null;
                if (value == null)
                {
                    _overrideThemeId = Guid.Empty;
                    newTheme = GetTheme();
                }
                else
                {
                    newTheme = value;
                    _overrideThemeId = newTheme.UniqueID;
                }
                LiveTheme = newTheme;
            }
        }

        /// <summary>
        /// Reads the theme from the property helper when there is one, and otherwise works it out
        /// through GetTheme without storing the result.
        /// </summary>
        public ITheme LiveTheme
        {
            get
            {
                if (_propHelper != null)
                {
                    return _propHelper.Theme;
                }
                return GetTheme();
            }
            set
            {
                base.Theme = value;
                ParentSubClassIdChanged();
            }
        }

        // Called from the MainWindow when the project theme changes
        public void OnProjectThemeChanged(Guid themeId)
        {
            // A page with its own override ignores project theme changes. Otherwise the new theme
            // is looked up through AppMngr.
            if (_overrideThemeId != Guid.Empty) //Page has its own theme override set
                return;

            LiveTheme = AppMngr.GetTheme(themeId);
        }

        /// <summary>
        /// Repaints after every layout update so that the board reflects the new layout.
        /// </summary>
        protected override void OnUpdateLayout()
        {
            base.OnUpdateLayout();
            Invalidate();
        }

        public virtual void Close()// returning void to keep the js api clean
        {
            CloseImpl();
        }
        /// <summary>
        /// Traces: Close() on a popup stores Cancel, Close(OK) stores OK and SystemClose stores
        /// SystemClose. A page that is not a popup keeps its previous result unless a value is
        /// passed. Every path ends in Dispose(true), so the page cannot be used after it is closed.
        /// </summary>
        private void CloseImpl(DialogReturn? dialogResult = null)
        {
            if (dialogResult != null)
                _dialogReturn = dialogResult.Value;

            if (_openAsPopup)
            {
                _dialogReturn = dialogResult ?? DialogReturn.Cancel;
                // The popup is removed before Dispose runs, while the page still has its record
                // and state.
                _mainWindow.PopupRemove(this);
            }
            Dispose(true);
        }
        #endregion

        #region - target
        /// <summary>
        /// Searches the children for a MessageWindow and returns null if none is found or the match
        /// is not a MessageWindow.
        /// </summary>
        public MessageWindow FindMessageWindow()
        {
            return ChildFind(null, typeof(MessageWindow), false, null, true, false) as MessageWindow;
        }
        #endregion

        #region - Child Board operations
        /// <summary>
        /// Sorts top to bottom and then left to right. For example, btn1 at (50,10) and btn2 at
        /// (20,10) have a Y difference of 0, so the result is 50-20=30 and btn2 comes first.
        /// </summary>
        private int SortButtonsByCoord(Button btn1, Button btn2)
        {
            if (btn1 == btn2)
            {
                return 0;
            }
            // from top to bottom, from left to right
            int xA = btn1.BoundingBox.X;
            int yA = btn1.BoundingBox.Y;
            int xB = btn2.BoundingBox.X;
            int yB = btn2.BoundingBox.Y;
            int yDiff = yA - yB;
            if (yDiff != 0)
            {
                return yDiff;
            }
            return xA - xB;
        }

        /// <summary>
        /// Checks only direct children. The exact-type test accepts only Button and FreeformButton
        /// and skips other subclasses. A button counts as empty when its text is null or empty and
        /// it has no symbol reference.
        /// </summary>
        public List<Button> FindEmptyButtons()
        {
            List<Button> buttons = new List<Button>();
            foreach (Atom atom in Children)
            {
                Type aType = atom.GetType();
                if (aType == typeof(Button) || aType == typeof(FreeformButton))
                {
                    Button btn = (Button)atom;
                    if ((btn.Text == null) || (btn.Text.Length == 0))
                    {
                        if (btn.SymbolRef == null)
                        {
                            buttons.Add(btn);
                        }
                    }
                }
            }
            // Sorted into reading order by SortButtonsByCoord, so callers can fill the buttons in
            // sequence.
            buttons.Sort(SortButtonsByCoord);
            return buttons;
        }
        #endregion

        #region - Editor functions
        /// <summary>
        /// Allows a copy drop only when the dragged data carries an image; anything else is
        /// refused.
        /// </summary>
        public override void OnDragEnter(PelteMex.AtlasCore.Base.Input.DragEventArgs e)
        {
            PelteMex.LWData.IDataObjectHelper data = e.Data;
            e.Effect = (data.HasImage() ? PelteMex.AtlasCore.Base.Input.DragDropEffects.Copy : PelteMex.AtlasCore.Base.Input.DragDropEffects.None);
        }
        /// <summary>
        /// The pre-edit notification is sent before the data is checked. When the data gives no
        /// symbol reference, the method returns and no symbol is added.
        /// </summary>
        public override void OnDragDrop(PelteMex.AtlasCore.Base.Input.DragEventArgs e)
        {
            MainWindowHost.OnPrePageEdit(this, "Drag & Drop");
            SymbolReference symbolRef = e.Data.ToSymbolRef(MainWindow.MediaManager);
            if (symbolRef == null)
            {
                return;
            }
            // create and add a smartsymbol(symbol only)
            SmartSym newSymbol = new SmartSym(_mainWindow, ClientRect, symbolRef, null, SmartSymLayout.SymbolOnly, null);
            // The drop point is in client coordinates, and the symbol is centred on it.
            Rectangle rect = NewSymbolRect(e.X, e.Y, symbolRef);
            newSymbol.BoundingBox = rect;
            // The default name is the translated friendly object name. ValidateName then adjusts
            // it before the child is added.
            newSymbol.Name = TranslationService.Instance.Translate(new TranslatableString("editor.friendlyObjectName." + newSymbol.FriendlyObjectName, newSymbol.FriendlyObjectName));
            newSymbol.ValidateName();
            AddChild(newSymbol);
            Invalidate();
            MainWindowHost.OnPostPageEdit(this, "Drag & Drop");
        }
        /// <summary>
        /// Worked case: an 800x600 client area allows at most 600x450. If AspectRect returns
        /// 600x300 and the drop is at (400,300), the result is X=100, Y=150, 600x300. The division
        /// is integer division, so odd sizes lose half a pixel.
        /// </summary>
        private Rectangle NewSymbolRect(int x, int y, SymbolReference symbolRef)
        {
            Rectangle clientRect = ClientRect;
            // don't let the symbol go over 3/4ths of the board
            int max_width = (clientRect.Width * 3) / 4;
            // The limits come from the client area, not the whole page, and are rounded down by
            // integer division.
            int max_height = (clientRect.Height * 3) / 4;

            // make the symbol no larger than the largest aspects of the screen
            int width = symbolRef.NativeWidth;
            int height = symbolRef.NativeHeight;
            // the rectangle that is calculated is centered at 0,0 and has the sizing and aspect of the
            // symbol
            Rectangle rect = PelteMex.Core.Common.AspectRect(width, height, max_width, max_height, HorizontalJust.Left, VerticalJust.Top, false);
            // now move the rectangle to where the native symbol is meant to appear...in this case
            // the location of the mouse pointer
            // Note: The Mouse coordinates are retrieved in the space of ClientRect
            rect.X = x - rect.Width / 2;
            // The rectangle may extend past the client edges when the drop is near a border;
            // nothing here clamps it.
            rect.Y = y - rect.Height / 2;
            return rect;
        }
        #endregion

        #region - File operations
        #region -- Save/Revert/Reload methods
        /// <summary>
        /// Save this page to the same PageLocation it was loaded from
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            // The dirty flag is cleared only once a save has gone through.
            if (_pageLocation == PageLocation.Unknown)
                return false;

            // A project page is saved through its record, which also receives a fresh thumbnail.
            // The media reference counts are then rebuilt so that the project view can be told
            // when new media references appeared.
            if (_pageLocation == PageLocation.ProjectManager)
            {
                #region save page to Manager
                if (_pageRec == null)
                    return false;

                _pageRec.SavePage(this);

                // GenerateThumbnail renders this page as it is now, after SavePage has run.
                _pageRec.SaveThumbnail(ThumbnailGeneratorFactory.Create().GenerateThumbnail(this, true));
                // Update media cache manager as media object references are added
                // as result of this save
                if (_mainWindow != null &&
                    _mainWindow.ProjectContext != null &&
                    _mainWindow.ProjectContext.MediaManager != null)
                {
                    ProjectSys.MpsMediaCacheManager mm = _mainWindow.ProjectContext.MediaManager;
                    // The page's reference branch is cleared and then rebuilt from its current
                    // content before the changes are committed.
                    mm.RemoveReferenceBranch(GetRefPath());
                    IncrementReferences(_mainWindow.ProjectContext);
                    ProjectSys.MpsMediaCacheManager.CommitResult commitResult;
                    if (mm.CommitReferences(out commitResult) &&
                       (commitResult & ProjectSys.MpsMediaCacheManager.CommitResult.Added) != 0)
                    {
                        // The UI is told only when the commit succeeds and its result includes the
                        // Added flag.
                        _mainWindow.AppMngr.AppUI.PageUpdated(_pageRec.RecordID, true);
                    }
                }
                #endregion -- save page to Manager

            }
            else if (Location == PelteMex.Atom.Page.PageLocation.File)
            {
                // File pages are written through the file-name Save overload. A failure returns
                // false and leaves IsDirty set.
                if (!Save(FileName, false))
                    return false;
            }
            IsDirty = false;
            return true;
        }

        /// <summary>
        /// Same as Reload: unsaved changes are discarded and the page is read back from its
        /// location.
        /// </summary>
        public bool Revert()
        {
            return Reload();
        }

        /// <summary>
        /// Resets the record's variables first, then reloads; the result of Reload is ignored and
        /// the method always returns true. In Reconfigure mode the page is activated and a PageOpen
        /// event is raised for it, as if it had just been opened.
        /// </summary>
        public bool Reset(bool resetSavedVars)
        {
            // reset page variables
            if (_pageRec != null && _pageRec.HasVariables)
            {
                _pageRec.ResetVariables(resetSavedVars);
            }
            Reload();

            // if we are reconfiguring, simulate a page open
            if (_mainWindow.MainWindowHost.Mode == MainWindowMode.Reconfigure)
            {
                OnActivate(true);
                HandleEvent(ScriptEventType.PageOpen, new EventObjectSetting[] {
                    new EventObjectSetting(EventObjectType.ThisObject, this) }, true);
            }

            return true;
        }

        /// <summary>
        /// Reload this page from either Manager or File
        /// </summary>
        /// <returns></returns>
        public bool Reload()
        {
            // These two calls run before the location is checked, so playback in the project
            // context is stopped even when the reload then fails.
            _mainWindow.OnBeforePageReload(this);
            _mainWindow.ProjectContext.StopAll();
            if (Location == PageLocation.Unknown)
                return false;

            if (Location == PageLocation.ProjectManager)
            {
                // Children are removed before loading. If loading fails, the page is left without
                // children, OnAfterPageReload is not called and IsDirty is unchanged.
                RemoveChildren(true);
                if (!_pageRec.LoadPage(this))
                {
                    return false;
                }
            }
            else if (Location == PageLocation.File)
            {
                RemoveChildren(true);
                if (!Load(FileName))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            // Cleared only after a successful load, and before the after-reload notification.
            IsDirty = false;
            _mainWindow.OnAfterPageReload(this);
            // call OnSetParent since it will be called at load in the case
            // of revert/reload in the MyBoard Editor
            OnSetParent();

            return true;
        }
        #endregion -- Save/Revert/Reload methods

        /// <summary>
        /// When RecursiveValidateUniqueId reports changed ids, the page is saved at once. For a
        /// page whose location is still Unknown, Save() returns false and nothing is written.
        /// </summary>
        private void FinalizeLoad()
        {
            if (RecursiveValidateUniqueId())
            {
                Save(); // If IDs changed then save to register the change.
            }
        }

        #endregion

        #region - Popup functions
        /// <summary>
        /// Show the page as a popup with default values
        /// </summary>
        /// <returns></returns>
        public bool ShowPopup()
        {
            // Defaults: modal, the default overlay color, zero offset, centred both ways.
            return ShowPopup(true, DefaultPopupOverlayColor, new Point(0, 0), HorizontalJust.Center, VerticalJust.Center);
        }

        /// <summary>
        /// Show the page as a popup
        /// </summary>
        /// <param name="bModal">TRUE if this is a modal popup. A modal popup will disable
        /// any background Pages from receiving events and does NOT animate</param>
        /// <param name="overlayColor">backShade color to use</param>
        /// <param name="offset"></param>
        /// <param name="hJust"></param>
        /// <param name="vJust"></param>
        /// <returns></returns>
        public virtual bool ShowPopup(bool bModal, System.Drawing.Color overlayColor, Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            // The popup flag is set before positioning and before the page is handed to the main
            // window, and it is not reset if InternalPopupAdd fails.
            _openAsPopup = true;

            PositionPageInMainWindow(offset, hJust, vJust);

            return _mainWindow.InternalPopupAdd(this, bModal, overlayColor, offset, hJust, vJust);
        }

        /// <summary>
        /// Takes the current page's scale so that the popup matches it, then positions itself with
        /// JustifyInCurrentPage. Both calls need a current page.
        /// </summary>
        public virtual void PositionPageInMainWindow(Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            Scale = _mainWindow.CurrentPage.Scale;
            Position = JustifyInCurrentPage(offset, hJust, vJust);
        }

        /// <summary>
        /// Both the page size and the offset are converted to screen space through the current
        /// page. The converted width and height of the offset are multiplied by the sign of each
        /// original component, so a zero component gives no offset on that axis.
        /// </summary>
        protected Point JustifyInCurrentPage(Point offset, HorizontalJust hJust, VerticalJust vJust)
        {
            Rectangle rect = new Rectangle(0, 0, Size.Width, Size.Height);
            _mainWindow.CurrentPage.ClientToScreen(ref rect);

            Rectangle rectOffset = new Rectangle(0, 0, offset.X, offset.Y);
            _mainWindow.CurrentPage.ClientToScreen(ref rectOffset);
            Point adjOffset = new Point(rectOffset.Width * Math.Sign(offset.X), rectOffset.Height * Math.Sign(offset.Y));

            Rectangle screenRect = _mainWindow.CurrentPage.ScreenRect;
            // Places the page rectangle inside the current page's screen rectangle according to
            // the justification, shifted by the adjusted offset, and returns its top-left corner.
            PelteMex.Core.Common.JustifyRect(adjOffset, hJust, vJust, screenRect, ref rect);

            return rect.Location;
        }

        /// <summary>
        /// Async call through the PopupRemoved to let the Page do something before final close
        /// </summary>
        /// <param name="rtrn"></param>
        public void Close(DialogReturn rtrn)
        {
            // The given result is stored and the popup is closed. A ShowDialog caller then
            // receives this value if the ModalEnded handler runs before Dispose.
            CloseImpl(rtrn);
        }

        public void SystemClose()
        {
            // Closes with SystemClose as the result, which callers can tell apart from OK or
            // Cancel.
            CloseImpl(DialogReturn.SystemClose);
        }
        #endregion - popup functions

        #region - Modal page support

        /// <summary>
        /// ShowDialog's defaults put the page at the top left, while ShowPopup() centres it.
        /// </summary>
        public Task<DialogReturn> ShowDialog()
        {
            return ShowDialog(DefaultPopupOverlayColor);
        }

        public Task<DialogReturn> ShowDialog(Color overlayColor)
        {
            return ShowDialog(overlayColor, new Point(0, 0), HorizontalJust.Left, VerticalJust.Top);
        }

        /// <summary>
        /// Puts the current execution context into a waiting state, shows the page as a modal popup
        /// and returns a task. When ModalEnded fires for this page, a one-shot handler restores the
        /// context, ends the wait, detaches itself and completes the task with the stored
        /// DialogReturn.
        /// </summary>
        public Task<DialogReturn> ShowDialog(
            System.Drawing.Color overlayColor, 
            Point point, 
            HorizontalJust horizontalJust, 
            VerticalJust verticalJust)
        {
            // Captured before the popup opens so that the handler can restore this context once
            // the dialog ends.
            AseContext prevContext = _mainWindow.ProjectContext.CurExecContext;
            if (prevContext != null)
            {
                prevContext.StartWait();
            }
            ShowPopup(true, overlayColor, point, horizontalJust, verticalJust);

            // Calling ShowDialog again while a dialog is pending replaces this field with a new
            // source.
            _modalTcs = new TaskCompletionSource<DialogReturn>();
            Atom.ModalEndedEvent modalEndedHandler = null;
            // The variable is declared as null first so that the lambda can refer to itself when
            // it unsubscribes.
            modalEndedHandler = atom =>
            {
                // ModalEnded fires for other atoms too, so any atom other than this page is
                // ignored.
                if (atom != this)
                    return;

                // the context may have already been disposed if the window was closed with the X button
                if (this._disposed)
                {
                    // Leaves early without restoring the context, ending the wait or
                    // unsubscribing. Dispose has already cancelled the task in that case.
                    return;
                }

                if (prevContext != null)
                {
                    _mainWindow.ProjectContext.CurExecContext = prevContext;
                    prevContext.EndWait();
                }
                ModalEnded -= modalEndedHandler; // free window
                // Completes with whatever CloseImpl or the protected setter stored. TrySetResult
                // does nothing if the task is already complete.
                _modalTcs.TrySetResult(_dialogReturn);
                _modalTcs = null;
            };
            ModalEnded += modalEndedHandler;

            return _modalTcs.Task;
        }

        /// <summary>
        /// True from ShowDialog until its handler completes the task. Cancellation in Dispose does
        /// not clear the field.
        /// </summary>
        public bool PendingDialogResult => _modalTcs != null;

        /// <summary>
        /// Checks the modal stack entries that come before this page and returns true if any of
        /// them is a modal Page. If this page is not on the stack, every entry is checked.
        /// </summary>
        public bool IsBelowModal() => MainWindow.ModalStack
            .TakeWhile(i => i.Atom != this) // above our page
            .Select(i => i.Atom as Page)
            .Any(page => page != null && page.Modal);

        #endregion

        #region - Themes
        /// <summary>
        /// Order of precedence: no app manager gives null, then the override id, then the app
        /// default when there is no record, and otherwise the theme stored on the record.
        /// </summary>
        private ITheme GetTheme()
        {
            if (AppMngr == null)
            {
                return null;
            }
            if (_overrideThemeId != Guid.Empty)
            {
                return AppMngr.GetTheme(_overrideThemeId);
            }
            if (_pageRec == null)
            {
                // page is unsaved project
                return AppMngr.DefaultTheme;
            }
            return AppMngr.GetTheme(_pageRec.GetThemeGuid());
        }
        #endregion

        #region - Method shortcuts from page factory *TEMP*


        // IncrementReferences performed after PageSaveEvent
        public static void IncrementReferences(MainWindow mainWnd, ProjectSys.MpsPage pageRec, bool regenThumbnail)
        {
            // Opens a full Page from the record, adds its media references to the project context,
            // optionally saves a new thumbnail, then detaches and disposes it. OpenPage's
            // FinalizeLoad may save the page on the way.
            if (mainWnd == null || pageRec == null)
                return;

            Page page = OpenPage(mainWnd, pageRec);

            if (page == null)
                return;

            // Given the main window as parent only while the references and thumbnail are
            // produced, and detached again before Dispose.
            page.Parent = mainWnd;
            page.IncrementReferences(mainWnd.ProjectContext);
            if (regenThumbnail)
            {
                pageRec.SaveThumbnail(ThumbnailGeneratorFactory.Create().GenerateThumbnail(page, true));
            }
            page.Parent = null;
            page.Dispose();
        }

        /// <summary>
        /// The page is created with an Unknown location unless the props name a project, in which
        /// case NewPage adds it there.
        /// </summary>
        public static Page NewPage(MainWindow mainWindow, NewPageProps props, string copyFrom)
        {
            return NewPage(mainWindow, props, PageLocation.Unknown, null, copyFrom);
        }

        public static Page NewPage(MainWindow mainWindow, PelteMex.Atom.NewPageProps props, PelteMex.Atom.Page pageToCopy)
        {
            return NewPage(mainWindow, props, PageLocation.Unknown, null, pageToCopy);
        }

        /// <summary>
        /// Returns null when there is no main window or the id matches no record.
        /// </summary>
        public static Page OpenPage(MainWindow mainWindow, int pageId)
        {
            if (mainWindow == null)
                return null;
            return OpenPage(mainWindow, mainWindow.ProjectContext.GetPage(pageId));

        }
        public static Page OpenPage(MainWindow mainWindow, string pagePath)
        {
            if (mainWindow == null)
                return null;
            return OpenPage(mainWindow, mainWindow.ProjectContext.GetPage(pagePath));
        }

        /// <summary>
        /// The record and the ProjectManager location are assigned before LoadPage, so the load
        /// sees a project page. FinalizeLoad may then save the page if its ids were changed.
        /// </summary>
        public static Page OpenPage(MainWindow mainWindow, ProjectSys.MpsPage pageRec)
        {
            if (pageRec == null)
                return null;
            if (mainWindow == null)
                return null;

            Page page = Page.Factory(mainWindow);
            if (page == null)
                return null;
            page._pageRec = pageRec;
            page._pageLocation = PageLocation.ProjectManager;

            if (!pageRec.LoadPage(page))
                return null;

            page.FinalizeLoad();
            return page;
        }

        /// <summary>
        /// Writes the page to the file. When createNew is false and the write succeeds, the page
        /// becomes a file page: if it was not one already it gets a new record that keeps only its
        /// name and no longer points at the project entry. When createNew is true the page keeps
        /// its current location and record.
        /// </summary>
        public static bool SaveAsFile(Page page, string fileName, bool createNew)
        {
            if (page == null)
                return false;

            if (page.Save(fileName))
            {
                if (!createNew)
                {
                    if (page.Location != PageLocation.File)
                        page._pageRec = new ProjectSys.MpsPage(page.Name);
                    page._fileName = fileName;
                    page._pageLocation = PageLocation.File;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves the project by name. Without a project context the project is null, and AddPage
        /// then returns false.
        /// </summary>
        public static Page SaveAsPage(MainWindow mainWindow, Page page, string newName, string project, bool overwrite)
        {
            if (mainWindow == null || page == null)
                return null;
            ProjectSys.MpsContext context = mainWindow.ProjectContext;
            return SaveAsPage(mainWindow, page, newName, (context != null) ? context.GetProject(project) : null, overwrite);
        }

        public static Page SaveAsPage(MainWindow mainWindow, Page page, string newName, int projectID, bool overwrite)
        {
            if (mainWindow == null || page == null)
            {
                return null;
            }
            ProjectSys.MpsContext context = mainWindow.ProjectContext;
            return SaveAsPage(mainWindow, page, newName, (context != null) ? context.GetProject(projectID) : null, overwrite);
        }

        /// <summary>
        /// A page whose record has no parent is renamed and added as it is. A page already in the
        /// tree is copied through NewPage, so the original entry is left untouched. Either way
        /// AddPage decides the result and applies the overwrite rule.
        /// </summary>
        public static Page SaveAsPage(MainWindow mainWindow, Page page, string newName, 
            ProjectSys.MpsProject project, bool overwrite)
        {
            if (mainWindow == null || page == null)
            {
                return null;
            }

            Page newPage = null;

            // if a new name is not given supply a default name
            if (string.IsNullOrEmpty(newName))
            {
                // An empty name falls back to DefaultName, which is "New Page" unless a derived
                // class overrides it.
                newName = page.DefaultName;
            }

            // if the source page is not a managed page, rename the current page
            // and save the page
            if (page._pageRec.FirstParent == null)
            {
                page.Rename(newName);
                newPage = page;
            }
            else
            {
                // The copy keeps the source page's size under the new name.
                NewPageProps props = new NewPageProps(newName, page.Size);
                newPage = NewPage(mainWindow, props, PageLocation.ProjectManager, null, page);
                if (newPage == null)
                {
                    return null;
                }
            }

            if (!AddPage(mainWindow.ProjectContext, newPage, project, null, overwrite))
            {
                return null;
            }

            return newPage;
        }

        /// <summary>
        /// Resolves the project by name and forwards with overwrite off. A null context gives a
        /// null project, and the five-argument AddPage returns false for that.
        /// </summary>
        public static bool AddPage(ProjectSys.MpsContext context, PelteMex.Atom.Page page, 
            string project, DataManager.DataRecord afterRecord)
        {
            return AddPage(context, page, (context != null) ?
                context.GetProject(project) : null, afterRecord, false);
        }

        /// <summary>
        /// Unlike the five-argument AddPage, this overload returns false for a null project instead
        /// of falling back to the root project.
        /// </summary>
        public static bool AddPage(ProjectSys.MpsContext context, PelteMex.Atom.Page page, 
            ProjectSys.MpsProject project, DataManager.DataRecord afterRecord)
        {
            if (page == null || project == null)
            {
                return false;
            }
            return AddPage(context, page, project, afterRecord, false);
        }

        /// <summary>
        /// Export in MPS format (same as calling Save)
        /// </summary>
        /// <param name="mainWindow">Main window that requested this page to be exported</param>
        /// <param name="pageId"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool ExportPage(MainWindow mainWindow, int pageId, string fileName)
        {
            // Loads the page from the project manager by id and writes it to the file; returns
            // false if the page cannot be opened.
            Page page = OpenPage(mainWindow, pageId);
            if (page == null)
                return false;
            return page.Save(fileName);
        }
        /// <summary>
        /// Export in MPS format (same as calling Save)
        /// </summary>
        /// <param name="mainWindow">Main window that requested this page to be exported</param>
        /// <param name="pagePath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool ExportPage(MainWindow mainWindow, string pagePath, string fileName)
        {
            Page page = OpenPage(mainWindow, pagePath);
            if (page == null)
                return false;
            return page.Save(fileName);
        }

        /// <summary>
        /// Creates a page with the File location and the given file name, optionally copied from a
        /// page id or another file.
        /// </summary>
        public static Page NewFile(MainWindow mainWindow, NewPageProps props, string fileName, string copyFrom)
        {
            return NewPage(mainWindow, props, PageLocation.File, fileName, copyFrom);
        }

        public static Page LoadFile(MainWindow mainWindow, string fileName)
        {
            // Returns null when the file does not load as a Page.
            Page page = Atom.LoadDynamic(mainWindow, fileName) as Page;
            if (page == null)
            {
                return null;
            }
            // The file page gets a new record with no name. The location and file name are set
            // after loading, and creation properties are stamped with the current host, time and
            // user.
            page._pageRec = new ProjectSys.MpsPage(null);
            page._pageLocation = PageLocation.File;
            page._fileName = fileName;
            page.FinalizeLoad();
            SetPageCreateProps(page);
            return page;
        }

        /// <summary>
        /// The page gets a new record and an Unknown location. As a result, FinalizeLoad cannot
        /// save even when ids change, and the creation properties are stamped afresh.
        /// </summary>
        public void PreparePageForBoardmakerImport(string fileName)
        {
            _pageRec = new ProjectSys.MpsPage(null);
            _pageLocation = PageLocation.Unknown;
            FinalizeLoad();
            SetPageCreateProps(this);
        }

        public static Page ImportFile(MainWindow mainWindow, string fileName, string name, string project)
        {
            if (mainWindow == null)
                return null;
            ProjectSys.MpsContext context = mainWindow.ProjectContext;
            return ImportFile(mainWindow, fileName, name, (context != null) ? context.GetProject(project) : null);
        }

        /// <summary>
        /// Names are chosen in this order: the override, the file's own page name, then "Imported
        /// Page". The chosen name is then made unique in the project, and the page is added without
        /// overwrite. A null project means the root project.
        /// </summary>
        public static Page ImportFile(MainWindow mainWindow, string fileName, string overrideName, ProjectSys.MpsProject project)
        {
            Page page = LoadFile(mainWindow, fileName);
            if (page == null)
            {
                return null;
            }
            if (project == null)
            {
                project = mainWindow.ProjectContext.RootProject;
            }
            string name = (!string.IsNullOrEmpty(overrideName)) ? overrideName : page.Name;
            if (string.IsNullOrEmpty(name))
            {
                name = "Imported Page";
            }
            page.Name = project.GenerateUniqueName(name);
            if (!AddPage(mainWindow.ProjectContext, page, project, null, false))
            {
                return null;
            }
            return page;
        }

        /// <summary>
        /// Rules: a null page fails; a null project falls back to the context's root; a record that
        /// already has a parent is refused, so a page cannot be added twice; an empty name gets the
        /// default. The record is inserted after afterRecord or appended, and then the page is
        /// saved. The result is true even if that save fails.
        /// </summary>
        public static bool AddPage(ProjectSys.MpsContext context, PelteMex.Atom.Page page, 
            ProjectSys.MpsProject project, DataManager.DataRecord afterRecord, bool overwrite)
        {
            if (page == null)
            {
                return false;
            }
            if (project == null && context != null)
            {
                project = context.RootProject;
            }
            if (project == null)
            {
                return false;
            }
            if (page._pageRec.FirstParent != null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(page.Name))
            {
                page.Rename(page.DefaultName);
            }
            DataManager.DataRecord existRec = project.GetRecord(page.Name);
            if (existRec != null)
            {
                // An existing entry with the same name is removed only when overwrite is set and
                // that entry is a page; without overwrite the new page gets a unique name.
                if (overwrite && existRec.ObjectTypeID == ProjectSys.ManagerItemType.Page)
                {
                    // The existing entry is removed only when it is itself a page. A folder or
                    // other entry with the same name stays, and the page is added alongside it
                    // under the same name.
                    project.Remove(existRec);
                }
                else if (!overwrite)
                {
                    // Without overwrite, a name clash is resolved by the unique name the project
                    // generates.
                    page.Rename(project.GenerateUniqueName(page.Name));
                }
            }
            // Set before the record is inserted and before Save, so Save() takes the
            // project-manager branch.
            page._pageLocation = PageLocation.ProjectManager;
            if (afterRecord != null)
            {
                project.Insert(page._pageRec, afterRecord);
            }
            else
            {
                project.Add(page._pageRec);
            }
            // The page is parented to the context's main window only when it has no parent. Save
            // runs with that parent, and this flag makes sure only a parent set here is removed
            // afterwards.
            bool setParent = false;
            if (page.Parent == null && context != null)
            {
                page.Parent = context.MainWindow;
                setParent = true;
            }
            page.Save();
            if (setParent)
            {
                page.Parent = null;
            }
            return true;
        }

        /// <summary>
        /// copyFrom is read as a page id when it parses as an integer, and as a file path
        /// otherwise. For example, "12" opens page 12, while a path must exist, have the right file
        /// type and pass the version check. The manager opened from that file is closed on every
        /// exit once it has been opened.
        /// </summary>
        private static Page NewPage(MainWindow mainWindow, NewPageProps props, PageLocation location,
            string fileName, string copyFrom)
        {
            Page pageToCopy = null;
            ProjectSys.MpsManager mpsManagerToClose = null;
            if (!string.IsNullOrEmpty(copyFrom))
            {
                // if the copyFrom value is an integer, assume it is a pageID
                int pageID = -1;
                try
                {
                    // int.Parse throws on text that is not numeric; the exception is caught and
                    // leads to the file branch. The text "-1" also parses to -1 and is treated as
                    // a path.
                    pageID = int.Parse(copyFrom);
                }
                catch
                {
                    // intentional: ignore exception
                    pageID = -1;
                }
                if (pageID != -1)
                {
                    pageToCopy = Page.OpenPage(mainWindow, pageID);
                    if (pageToCopy == null)
                    {
                        return null;
                    }
                }
                else
                {
                    // if this is not a page ID assume it is a file on disk.
                    // if the extension is xmp, we need to open the Manager file and
                    // extract the page out

                    // check extension
                    if (!File.Exists(copyFrom))
                    {
                        return null;
                    }
                    if (!FileExtensionManager.IsFileType(FileType.FillMyBoard, copyFrom))
                    {
                        return null;
                    }
                    mpsManagerToClose = new ProjectSys.MpsManager();
                    if (!mpsManagerToClose.Open(copyFrom))
                    {
                        return null;
                    }
                    // The UI version check may stop the operation. The manager is closed before
                    // returning null.
                    if (!mainWindow.AppMngr.AppUI.CheckFileVersion(mpsManagerToClose))
                    {
                        // the user chose not to proceed or the manager version is not applicable
                        // --> abort the operation
                        mpsManagerToClose.Close();
                        return null;
                    }
                    // open the first page in the manager and use this for the page to copy
                    ProjectSys.MpsPage firstPage = mpsManagerToClose.FindFirstPage(true);
                    if (firstPage != null)
                    {
                        pageToCopy = Page.OpenPage(mainWindow, firstPage);
                    }
                    if (pageToCopy == null)
                    {
                        // close the .mpr file
                        mpsManagerToClose.Close();
                        return null;
                    }
                }
            }
            Page newPage = NewPage(mainWindow, props, location, fileName, pageToCopy);
            // Closed only after NewPage has finished cloning, because the source page was loaded
            // from this manager.
            if (mpsManagerToClose != null)
            {
                mpsManagerToClose.Close();
            }
            return newPage;
        }

        /// <summary>
        /// Either clones the source page with a detached copy of its record, or builds an empty
        /// page from the factory at the requested size. It then sets the location, file name and
        /// name, stamps creation properties, and adds the page to props.Project when one is given.
        /// </summary>
        private static Page NewPage(MainWindow mainWindow, NewPageProps props, PageLocation location, 
            string fileName, Page pageToCopy)
        {
            if (props == null)
            {
                return null;
            }
            Page page = null;
            if (pageToCopy != null)
            {
                page = (Page)pageToCopy.Clone();

                if (pageToCopy.PageRecord != null)
                {
                    // The folder that holds the page: the page's own record (its ProjectFolder) would
                    // copy the page into itself, and the copy's save would recurse without end.
                    ProjectSys.MpsFolder folderNode = pageToCopy.PageRecord.FirstParent as ProjectSys.MpsFolder;
                    // CopyTo places the new record under the source's folder, and RemoveFrom takes
                    // it out again right away. AddPage refuses records that still have a parent.
                    page._pageRec = (ProjectSys.MpsPage)pageToCopy.PageRecord.CopyTo(folderNode);
                    // After CopyTo, the cloned PageRec is inserted to to the folderNode in
                    // the NODE TREE but NOT in the FILE, since properties are ONLY saved to
                    // the FILE after an Update/Insert there is no pre-existing record in the
                    // database and an update is performed rather than an insert
                    // Therefore, cloning the page is not going to war with the active page
                    // record on the page being cloned from
                    page._pageRec.RemoveFrom(folderNode, false);
                }
            }
            if (page == null)
            {
                page = Page.Factory(mainWindow);
                page.Size = props.Size;
            }
            // Naming a project in the props forces the ProjectManager location, whatever location
            // was passed.
            page._pageLocation = (props.Project != null) ? PageLocation.ProjectManager : location;
            if (location == PageLocation.File)
            {
                page._fileName = fileName;
            }

            // Rename fails silently if the record rejects the name; the page then keeps the cloned
            // or default name.
            page.Rename(props.Name);

            SetPageCreateProps(page);

            if (props.Project != null)
            {
                // no need to supply MpsContext and MainWindow to AddPage as we have
                // all the required info already
                if (!AddPage(mainWindow?.ProjectContext, page, props.Project, props.AfterRecord, false))
                {
                    // A failed AddPage discards the page and returns null.
                    return null;
                }
            }

            return page;
        }

        /// <summary>
        /// Works on the page's current record and app manager; a page with no record is skipped.
        /// </summary>
        public static void SetPageCreateProps(Page page)
        {
            SetPageCreateProps(page.PageRecord, page.AppMngr);
        }

        /// <summary>
        /// Overwrites any values already present, so cloned, imported and loaded pages get a new
        /// creation time and user. Target and CreatedWith get the host product only when an app
        /// manager exists. DateTime.Now.ToString uses the current culture's format.
        /// </summary>
        public static void SetPageCreateProps(ProjectSys.MpsPage pageRec, IAppMngr appMngr)
        {
            if (pageRec == null)
            {
                return;
            }

            if (appMngr != null)
            {
                pageRec.Properties[ProjectSys.ContentPropertyList.Type.Target] = appMngr.HostProduct.ToString();
                pageRec.Properties[ProjectSys.ContentPropertyList.Type.CreatedWith] = appMngr.HostProduct.ToString();
            }

            pageRec.Properties[ProjectSys.ContentPropertyList.Type.CreatedAt] = DateTime.Now.ToString();
            pageRec.Properties[ProjectSys.ContentPropertyList.Type.CreatedBy] = UserIdentity.GetName();

        }

        /// <summary>
        /// OpenPage and NewPage create their pages here.
        /// </summary>
        public static Page Factory(MainWindow mainWindow)
        {
            return new Page(mainWindow);
        }

        #endregion
    }
}
