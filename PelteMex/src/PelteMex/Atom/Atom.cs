/*
 * Abstract base for every element in a tree of on-screen objects rooted at a MainWindow. It keeps
 * the element's animated geometry, capabilities, theme properties, script events and XML
 * persistence, and it supplies the hit testing, screen-model building, coordinate mapping and
 * cloning that the rest of the tree relies on. Geometry setters funnel into TransformChanged,
 * which rebuilds the local matrices, then rebuilds the screen matrix from the parent's screen
 * matrix, then notifies the parent. Assigning Parent books the atom with the new AtomOpen and runs
 * OnSetParent, which copies the main window, top atom, theme and TopLevel capability down the
 * subtree. Children are reached only by casting to AtomOpen whenever HasChildren or
 * HasHitTestChildren is true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

using Brevity;

using Common.Base.DataTypes;
using CommonRefactor.Base.DataTypes;

using PelteMex.AppManager;
using PelteMex.AseCore.Engine;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;

using ProjectSys;

using Animation = PelteMex.Core.VectorAnimation;
using AtomCursor = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.AtomCursor;
using AtomCursors = AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors;
using Color = System.Drawing.Color;
using Debug = System.Diagnostics.Debug;
using IDataBinding = PelteMex.AtlasCore.Base.BW.IDataBinding;
using IExporter = PelteMex.Interfaces.IExporter;
using IXmlSerializable = Common.Base.XMLParsing.IXmlSerializable;
using MpsFolder = ProjectSys.MpsFolder;
using Path = System.IO.Path;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using Rectangle = System.Drawing.Rectangle;
using RectangleF = System.Drawing.RectangleF;
using Regex = System.Text.RegularExpressions.Regex;
using Sound = PelteMex.AtlasCore.NetStandard.Media.Sound;
using Size = System.Drawing.Size;
using SizeF = System.Drawing.SizeF;
using StringBuilder = System.Text.StringBuilder;
using StringComparison = System.StringComparison;
using Type = System.Type;

using CommonRefactor.Base.WinControls;
using PelteMex.Themes;


namespace PelteMex.Atom
{
	/// <summary>
	/// Shared base for on-screen elements. Any subclass whose HasChildren or HasHitTestChildren
	/// returns true must also derive from AtomOpen, because the recursive helpers here cast this to
	/// AtomOpen to reach the child lists. Most theme-backed properties read _propHelper without a
	/// null check, so they need an AppMngr when the atom is built.
	/// </summary>
	public abstract class Atom : Animator, IScriptEventOwner, ICloneable, IDisposable, IInputHandler, IAtom, IPropertyPaneEditable, IThemeable, ICrawlerFeedback
	{
		#region XML strings
		/// <summary>
		/// Element names read by Load and written by Save. Load compares them with
		/// OrdinalIgnoreCase, so letter case in stored files does not matter.
		/// </summary>
		public const String XmlNode_Version = "version";
		public const String XmlNode_Name = "name";
		public const String XmlNode_Parent = "parent";
		public const String XmlNode_BoundingBox = "boundingBox";
		public const String XmlNode_Scale = "scale";
		public const String XmlNode_Offset = "offset";
		public const String XmlNode_Scroll = "scroll";
		public const String XmlNode_Rotation = "rotation";
		public const String XmlNode_UniqueID = "uniqueId";
		public const String XmlNode_Visible = "Visible";
		public const String XmlNode_Enabled = "Enabled";
		public const String XmlNode_Scannable = "Scannable";
		public const String XmlNode_Locked = "Locked";
		public const String XmlNode_ScanOrder = "scanOrder";
		public const String XmlNode_GroupScanType = "groupScanType";
		public const String XmlNode_MovableType = "MovableType";
		public const String XmlNode_IsTarget = "IsTarget";
		public const String XmlNode_TargetScanType = "targetscan";
		public const String XmlNode_GridLoc = "GridLoc";
		public const String XmlNode_Message = "message";
		public const String XmlNode_AudioCue = "audioCue";
		public const String XmlNode_RowColAudioCue = "rowColAudioCue";
		public const String XmlNode_TextCue = "textCue";
		public const String XmlNode_DesignerEvents = "designerEvents";
		public const String XmlNode_HorizontalAlignment = "horzalign";
		public const String XmlNode_VerticalAlignment = "vertalign";
		public const String XmlNode_Padding = "padding";
		public const String XmlNode_DataBinding = "DataBinding";
		public const String XmlNode_ClientMargin = "ClientMargin";
		public const String XmlNode_BkgImage = "bkgImg";
		public const String XmlNode_HostOverrideFlags = "HostOverrideFlags";
		public const String XmlNode_Scrollable = "scrollable";
		public const String XmlNode_SwipeStyle = "swipestyle";
		public const String XmlNode_ScrollVis = "scrollvis";
		public const String XmlNode_LCLID = "lclid";

		/// <summary>
		/// Unlike its neighbours this is a static field rather than a const, so it can be
		/// reassigned at runtime. Save always writes it as the element name, and XmlNode_ObjectProp
		/// returns it unless overridden.
		/// </summary>
		public static String XmlNode_Object = "atom";
		public const String XmlAttr_Value = "value";
		public const String XmlAttr_Type = "type";
		public const String XmlAttr_Version = "version";
		public const String XmlAttr_Text = "text";
		public const String XmlAttr_X = "X";
		public const String XmlAttr_Y = "Y";
		public const String XmlAttr_Width = "Width";
		public const String XmlAttr_Height = "Height";
		#endregion XML strings

		/// <summary>
		/// Name of the wrapper element that SaveDynamic writes and LoadDynamic looks for. The
		/// wrapper's class attribute names the atom's type, and its key attribute names the child
		/// element that holds the atom's own data.
		/// </summary>
		public const String keyDynamicWrapper = "atomwrapper";
		protected const String keyDynamicClass = "class";
		protected const String keyDynamicKey = "key";

		/// <summary>
		/// Set only by ModalStart and cleared only by ModalEnd, and only after the main window
		/// accepts the change.
		/// </summary>
		private bool _modal;
		/// <summary>
		/// Raw parent reference. The Parent getter hides it while a reparent is running, and
		/// MyParent reads or writes it without any bookkeeping.
		/// </summary>
		private AtomOpen _parent;
		private Atom _owner;
		/// <summary>
		/// Re-entry guard for the Parent setter. It stays true while the old parent's RemoveChild,
		/// the new parent's AddChild and OnSetParent run, so any Parent assignment those calls make
		/// is ignored.
		/// </summary>
		private bool _atomReparentInProcess;
		private ScriptEvents _events;
		private bool _disposed;
		private bool _visible;
		/// <summary>
		/// Capabilities as assigned. The Capabilities getter masks some bits on the way out, so
		/// code that must keep the stored value reads this field instead.
		/// </summary>
		private Capability _capabilities;
		private String _designerEvents;
		/// <summary>
		/// Keyed case-insensitively, so "Tag" and "tag" name the same custom property.
		/// </summary>
		private Dictionary<string, object> _customProperties;
		protected String _name;
		protected String _uniqueId;
		protected int _clientMargin;
		protected bool _enabled;
		protected bool _locked;
		protected bool _scannable;
		protected String _message;
		protected String _audioCue;
		protected String _rowColAudioCue;
		/// <summary>
		/// Together with _layoutChanged, this lets PendLayout defer OnUpdateLayout while layout is
		/// disabled and replay it once when LayoutEnabled becomes true again.
		/// </summary>
		protected bool _layoutEnabled;
		protected bool _layoutChanged;
		protected MainWindow _mainWindow;
		/// <summary>
		/// The ancestor that sits directly under the main window, or this atom itself when it is
		/// that child. OnSetParent sets it, and PageOf uses it.
		/// </summary>
		protected Atom _topAtom;
		/// <summary>
		/// Created in the constructor only when an AppMngr is available. ClientRect and Theme allow
		/// for it being null, but most of the theme properties do not.
		/// </summary>
		protected ThemePropHelper _propHelper;
		/// <summary>
		/// Local, client and screen matrices are rebuilt by UpdateTransform and OnTransformChanged.
		/// MapPoints reads _screenMatrix directly to convert coordinates.
		/// </summary>
		protected AtomMatrix _localMatrix;
		protected AtomMatrix _localClientMatrix;
		protected AtomMatrix _screenMatrix;
		/// <summary>
		/// Animated scroll, size and offset. The position, rotation and scale animations belong to
		/// the Animator base class.
		/// </summary>
		protected Animation _animScroll;
		protected Animation _animSize;
		protected Animation _animOffset;
		protected MovableObjectType _movableType;
		protected bool _isTarget;
		protected AtomTargetScanType _targetScanType;
		protected GroupScanType _groupScanType;
		protected AtomImage _bkgImage;
		protected bool _scrollable;
		protected AtomScrollVisibility _scrollVisibility;
		protected AtomSwipeStyle _swipeStyle;
		public bool IsEmbedded;
		private AtlasPadding _padding;
		private bool _ignoreInLayout;
		/// <summary>
		/// Built by AtomRendererFactory in the constructor. Draw delegates to it, and Dispose
		/// releases it when it implements IDisposable.
		/// </summary>
		public IAtomRenderer AtomRenderer;

		public event ModalEndedEvent ModalEnded;

		public virtual AtomImage BackgroundAtomImage { get { return _bkgImage; } }

		public static bool IgnoreZOrderInDraw { get; set; }

		public virtual String FriendlyObjectName
		{
			get { return "Object"; }
		}

		/// <summary>
		/// Returns the XML node name of the object's main CompoundProperty.
		/// </summary>
		public virtual String XmlNode_ObjectProp
		{
			get { return Atom.XmlNode_Object; }
		}

		/// <summary>
		/// PageOpen, PageClose and Highlighted are always supported. Drag events are added for
		/// movable atoms, target events for drop targets, and Scroll for scrollable atoms. The
		/// event dispatcher ignores any event type outside this mask, so a movable atom that is not
		/// a target never runs a TargetEnter script.
		/// </summary>
		public virtual ScriptEventType SupportedEventTypes
		{
			get
			{
				ScriptEventType eTypes = ScriptEventType.PageOpen | ScriptEventType.PageClose | ScriptEventType.Highlighted;
				if (_movableType != MovableObjectType.None)
				{
					eTypes |= ScriptEventType.DragStart | ScriptEventType.DragEnter | ScriptEventType.DragLeave | ScriptEventType.DragDrop | ScriptEventType.DragCancel;
				}
				if (_isTarget)
				{
					eTypes |= ScriptEventType.TargetStart | ScriptEventType.TargetEnter | ScriptEventType.TargetLeave | ScriptEventType.TargetAdd |
						ScriptEventType.TargetRemove | ScriptEventType.TargetCancel;
				}
				if (_scrollable)
				{
					eTypes |= ScriptEventType.Scroll;
				}
				return eTypes;
			}
		}

		public virtual ScriptEventType DefaultEventType
		{
			get { return ScriptEventType.PageOpen; }
		}

		public virtual String Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Refreshes the main window's child-rectangle data in editing mode, but only when this
		/// atom or one of its descendants can be selected. Mode reads MainWindowHost, so a main
		/// window must be attached before this runs.
		/// </summary>
		protected void NotifyScanChange()
		{
			if (HasCapability(Capability.Selectable, true))
			{
				if (Mode == ApplicationMode.Editing)
				{
					_mainWindow.SetChildRectChanged(); // Ensures crawler data is accurate after onscreen edits.
				}
			}
		}

		/// <summary>
		/// Moves through the _boundingBox property with zero-second moves. Unlike the BoundingBox
		/// setter, it does not clamp to the minimum size, call TransformChanged, notify the scan
		/// data or update Padding, so the matrices keep the old position until something else
		/// recomputes them.
		/// </summary>
		public virtual void JustMoveXY(int x, int y)
		{
			_boundingBox = new Rectangle(x, y, _boundingBox.Width, _boundingBox.Height);
		}

		/// <summary>
		/// Used to determine how children atoms are clipped.  Defaults to BoundingBox.Size.
		/// </summary>
		public virtual Rectangle ClientRect
		{
			// Starts from the theme's client rectangle when a theme helper exists, otherwise from
			// the full local rectangle, and then shrinks it by _clientMargin on every side. For
			// example, a 100x50 atom with no helper and a margin of 5 gives (5,5,90,40).
			get
			{
				Rectangle rc;
				if (_propHelper != null)
					rc = _propHelper.GetRect(ThemeRect.Client, LocalRect);
				else
					rc = new Rectangle(0, 0, Size.Width, Size.Height);
				rc.Inflate(-_clientMargin, -_clientMargin);
				return rc;
			}
		}

		public virtual int ClientMargin
		{
			get { return _clientMargin; }
			// Changing the margin changes ClientRect, so layout is requested or, while layout is
			// disabled, marked pending.
			set { _clientMargin = value; PendLayout(); }
		}

		/// <summary>
		/// Rect is exactly the same as BoundingBox.
		/// </summary>
		public virtual Rectangle OcclusionRect { get { return BoundingBox; } }

		public virtual String GetText(GetTextType type, bool includeFormatting, bool includeCode, bool includeSpeech)
		{
			return null;
		}

		/// <summary>
		/// Convenience form that returns plain text with no formatting, code or speech. The base
		/// class returns null.
		/// </summary>
		public String GetText(GetTextType type)
		{
			return GetText(type, false, false, false);
		}

		public virtual void SetText(String text, bool isUserText, SymbolateType symbolateType)
		{
		}

		public virtual bool Selectable { get { return false; } set { } } // DO NOT IMPLEMENT THIS YET!! THERE ARE CHALLENGES!

		public virtual String PropertySpeakText { get { return null; }	}

		public virtual String PropertySymbol
		{
			get { return null; }
			set { }
		}

		public virtual PelteMex.Core.HorizontalJust PropertyHorzJust
		{
			get { return PelteMex.Core.HorizontalJust.Center; }
			set { }
		}

		public virtual PelteMex.Core.VerticalJust PropertyVertJust
		{
			get { return PelteMex.Core.VerticalJust.Middle; }
			set { }
		}

		/// <summary>
		/// Pane-facing colour, border and shape properties forward to the themed properties and
		/// rely on conversions between Color and the theme reference types.
		/// </summary>
		public virtual Color PropertyColor
		{
			get { return BgColor; }
			set { BgColor = value; }
		}

		public virtual Color PropertyBorderColor
		{
			get { return BorderColor; }
			set { BorderColor = value; }
		}

		public virtual ThemeIntRef PropertyBorderWidth
		{
			get { return BorderWidth; }
			set { BorderWidth = value; }
		}

		public virtual ThemeEnumRef<ShapeType> PropertyShape
		{
			get { return Shape; }
			set { Shape = value; }
		}

		public virtual Boolean MaintainAspect
		{
			get{return false;}
			set{}
		}

		//
		// Atom Scripting properties
		public HorizontalAlign HorizontalAlignment
		{
			get;
			set;
		}

		public VerticalAlign VerticalAlignment
		{
			get;
			set;
		}

		public AtlasPadding Padding
		{
			get { return _padding; }
			set { _padding = value; }
		}

		public int HorizontalPages
		{
			get;
			set;
		}

		public int VerticalPages
		{
			get;
			set;
		}

		public String DataBinding
		{
			get;
			set;
		}

		// --- Scroll and Swipe specific ---
		public bool HostOverrideScrollVisibility
		{
			// Each HostOverride flag property tests or toggles one bit of _hostOverrideFlags. That
			// field starts as HostOverrideFlags.All, so all three report true on a new atom.
			get
			{
				return (_hostOverrideFlags & HostOverrideFlags.ScrollVis) != 0;
			}

			set
			{
				if (value == true)
				{
					_hostOverrideFlags |= HostOverrideFlags.ScrollVis;
				}
				else
				{
					_hostOverrideFlags &= ~HostOverrideFlags.ScrollVis;
				}
			}
		}

		public bool HostOverrideSwipeStyle
		{
			get
			{
				return (_hostOverrideFlags & HostOverrideFlags.SwipeStyle) != 0;
			}

			set
			{
				if (value == true)
				{
					_hostOverrideFlags |= HostOverrideFlags.SwipeStyle;
				}
				else
				{
					_hostOverrideFlags &= ~HostOverrideFlags.SwipeStyle;
				}
			}
		}

		public bool HostOverrideScrollSize
		{
			get
			{
				return (_hostOverrideFlags & HostOverrideFlags.ScrollSize) != 0;
			}

			set
			{
				if (value == true)
				{
					_hostOverrideFlags |= HostOverrideFlags.ScrollSize;
				}
				else
				{
					_hostOverrideFlags &= ~HostOverrideFlags.ScrollSize;
				}
			}
		}

		public HostOverrideFlags HostOverrideFlags
		{
			get { return _hostOverrideFlags; }
			set { _hostOverrideFlags = value; }
		}

		public bool Scrollable
		{
			get { return _scrollable; }
			set { _scrollable = value; }
		}

		public AtomSwipeStyle SwipeStyle
		{
			get { return _swipeStyle; }
			set { _swipeStyle = value; }
		}

		public AtomScrollVisibility ScrollVisibility
		{
			get { return _scrollVisibility; }
			set { _scrollVisibility = value; }
		}
		// ---

		public virtual String ChunkText	
		{
			get
			{
				// Never returns null. When GetText has no plain text, the result is an empty
				// string.
				var text = GetText(GetTextType.Plain, false, false, false);
				return text == null ? "" : text;
			}
		}

		public virtual FontDescr PropertyFont
		{
			get { return null; }
			set { }
		}

		public virtual Color PropertyTextColor
		{
			get { return Color.Black; }
			set{}
		}

		public virtual Color PropertyTextBackgroundColor
		{
			get { return Color.Transparent; }
			set { }
		}

		public virtual int PropertySymbolateHgt
		{
			get { return -1; }
			set { }
		}

		public virtual SymbolateLocation PropertySymbolateLoc
		{
			get { return SymbolateLocation.OnBottom; }
			set { }
		}

		public virtual SymbolateWordType PropertySymbolateWhat
		{
			get { return SymbolateWordType.All; }
			set { }
		}

		public virtual List<String> PropertySymbolateWords
		{
			get { return null; }
			set { }
		}

		public virtual int PropertyLineLeading
		{
			get { return 0; }
			set { }
		}

		public virtual ITheme Theme
		{
			get
			{
				// Without a theme helper the getter returns null and the setter does nothing.
				return _propHelper == null ? null : _propHelper.Theme;
			}
			set
			{
				if (_propHelper != null)
				{
					_propHelper.Theme = value;
				}
			}
		}

		public virtual ThemePropHelper ThemePropHelper
		{
			get { return _propHelper; }
		}

		public virtual MovableObjectType DragType
		{
			get
			{
				return _movableType;
			}
			set
			{
				// A non-None drag type also adds Selectable, because drag sources must be
				// selectable to join the screen model. Setting None again does not remove that
				// capability.
				_movableType = value;
				if (_movableType != MovableObjectType.None)
				{
					AddCapabilities(Capability.Selectable);
				}
			}
		}

		public virtual bool IsTarget
		{
			get
			{
				return _isTarget;
			}
			set
			{
				_isTarget = value;
			}
		}

		public virtual AtomTargetScanType TargetScanType
		{
			get
			{
				return _targetScanType;
			}
			set
			{
				_targetScanType = value;
			}
		}

		public virtual bool IsTransparent
		{
			get
			{
				// Any alpha below 255 in the current background colour counts as transparent. This
				// reads _propHelper, so it needs a theme helper.
				return BgColor.CurVal.A < 255;
			}
		}

		public virtual String AudioCue
		{
			get
			{
				// With no explicit cue, the atom's current plain text is spoken instead.
				if (String.IsNullOrEmpty(_audioCue))
					return GetText(GetTextType.Plain, false, false, false);

				return _audioCue;
			}
			set
			{
				// When no cue is stored and the new value equals the current plain text, nothing
				// is stored, so the cue keeps following the text. For example, with text "Go",
				// setting "Go" leaves the field null, and a later text change to "Stop" makes
				// AudioCue return "Stop".
				if (String.IsNullOrEmpty(_audioCue) && value == GetText(GetTextType.Plain, false, false, false))
					return;

				_audioCue = value;
			}
		}

		public virtual String RowColAudioCue
		{
			get
			{
				// Falls back to AudioCue, which in turn falls back to the plain text, so this
				// returns something whenever the atom has text.
				if (String.IsNullOrEmpty(_rowColAudioCue))
					return AudioCue;

				return _rowColAudioCue;
			}
			set
			{
				_rowColAudioCue = value;
			}
		}

		/// <summary>
		/// Reads and writes the stored cue directly, without the text fallback or the equal-to-text
		/// check used by AudioCue.
		/// </summary>
		public virtual String RealAudioCue
		{
			get
			{
				return _audioCue;
			}
			set
			{
				_audioCue = value;
			}
		}

		public virtual String Message
		{
			get
			{
				// An empty or null message falls back to the speaking form of the text, including
				// speech content.
				if (String.IsNullOrEmpty(_message))
					return GetText( GetTextType.Speaking, false, false, true );

				return _message;
			}
			set
			{
				_message = value;
			}
		}

		public virtual String TextCue
		{
			get;
			set;
		}

		public virtual Boolean HasChildren
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Hit testing and screen-model building recurse only when this is true and then read
		/// AtomOpen.HitTestChildren. Overriding it lets a container hide its children from those
		/// searches.
		/// </summary>
		public virtual Boolean HasHitTestChildren
		{
			get
			{
				return HasChildren;
			}
		}

		public virtual SmartSymLayout SymbolLayout
		{
			get { return SmartSymLayout.BottomCenter; }
			set { }
		}

		public virtual Boolean VisibleSelection
		{
			get
			{
				return true;
			}
		}

		public Atom Owner
		{
			get { return _owner; }
			set { _owner = value; }
		}

		public AtomOpen MyParent
		{
			// Plain field access. Unlike Parent, it calls no AddChild, RemoveChild or OnSetParent,
			// and it is not hidden during a reparent.
			get { return _parent; } // Use this if all you want is the parent.
			set { _parent = value; }
		}

		public virtual AtomOpen Parent
		{
			// When Parent is assigned, parent calls Add/RemoveChild to modify the atom list.
			get
			{
				// Returns null while a reparent is in progress, so code reached from AddChild,
				// RemoveChild or OnSetParent sees no parent through this getter.
				if (_atomReparentInProcess == true)
					return null;

				return _parent;
			}
			set
			{
				// Reentrantly ignore this while the parent is in the middle of making it's change.
				if (_atomReparentInProcess == true)
				{
					return;
				}
				// The guard is raised before any comparison, and the finally block always lowers
				// it, including on the early return for an unchanged parent and on an exception.
				_atomReparentInProcess = true;

				try
				{
					// Ignore this call if nothing has changed.
					if (_parent == value)
					{
						return;
					}

					// Unbook from old parent.
					if (_parent != null)
					{
						_parent.RemoveChild(this);
					}

					// Behavior here is that the parent proactively calls things in it's ecosystem.
					// Set parent.
					_parent = value;

					// Book with new parent.
					if (_parent != null)
					{
						_parent.AddChild(this);
					}

					// Runs while the guard is still raised, which is why OnSetParent works with
					// _parent and not with Parent.
					OnSetParent();
				}
				finally
				{
					_atomReparentInProcess = false;
				}
			}
		}

		public ApplicationMode Mode
		{
			get
			{
				// Goes through MainWindowHost, so it throws when no main window is attached.
				return MainWindowHost.Mode;
			}
		}

		public MainWindow MainWindow
		{
			get { return _mainWindow; }
		}

		public IMainWindowHost MainWindowHost
		{
			get
			{
				if (_mainWindow != null)
				{
					return _mainWindow.MainWindowHost;
				}
				return null;
			}
		}

		public IAppMngr AppMngr
		{
			get
			{
				return _mainWindow?.AppMngr;
			}
		}

		public Atom TopAtom
		{
			get { return _topAtom; }
		}

		public AtomCursor Cursor
		{
			get
			{
				if (_mainWindow != null)
				{
					return _mainWindow.Cursor;
				}
				// Without a main window the default cursor is reported and assignments are
				// dropped.
				return AtomCursors.Default;
			}

			set
			{
				if (_mainWindow != null)
				{
					_mainWindow.Cursor = value;
				}
			}
		}

		public bool Modal
		{
			get { return _modal; }
		}

		public string UniqueId
		{
			get {return _uniqueId;}
		}

		public int ZOrder
		{
			get
			{
				// Z order is owned by the parent's child list. An atom without a parent reports 0
				// and ignores assignments.
				return _parent == null ? 0 : _parent.GetZOrderOfChild(this);
			}
			set
			{
				if (_parent != null)
					_parent.SetZOrderOfChild(this, value);
			}
		}

		public Point Center
		{
			get
			{
				// Returns the grid-relative position.
				return new Point(Position.X + (Size.Width / 2), Position.Y + (Size.Height / 2));
			}
		}
		public int MinimumSize
		{
			get
			{
				return _minimumSize;
			}
		}
		public Rectangle LocalRect
		{
			get
			{
				return new Rectangle(0, 0, Size.Width, Size.Height);
			}
		}

		public Capability Capabilities
		{
			get
			{
				Capability caps = _capabilities;
				// Locked atoms, and children of a Grid or Fill layout, lose Movable, Sizable and
				// EditInPlace here, because their placement is fixed. The stored value is left
				// unchanged, so unlocking or leaving the layout restores those bits.
				if (Locked || ( _parent != null && ( _parent.LayoutType == AtomLayoutType.Grid || _parent.LayoutType == AtomLayoutType.Fill )))
				{
					caps &= ~( Capability.Movable | Capability.Sizable | Capability.EditInPlace );
				}
				return caps;
			}
			set
			{
				_capabilities = value;
			}
		}

		public virtual bool InHiddenCell
		{
			get
			{
				// An atom whose grid column or row index is at or beyond the parent's grid size
				// sits in a hidden cell. For example, with GridColumns 3, a GridLocation.X of 3 is
				// hidden.
				if (_parent != null && _parent.LayoutType == AtomLayoutType.Grid)
				{
					if (GridLocation.X >= _parent.GridColumns || GridLocation.Y >= _parent.GridRows)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool Visible
		{
			get
			{
				// A hidden grid cell hides the atom whatever its own flag says. The setter below
				// compares and stores only the atom's own flag.
				if (InHiddenCell)
				{
					return false;
				}
				return _visible;
			}
			set
			{
				if (_visible != value)
				{
					_visible = value;
					// Visibility is announced as a Size transform change, so parents that lay out
					// their children are told.
					OnTransformChanged(AtomTransformType.Size);
					Invalidate();
					NotifyScanChange();
				}
			}
		}

		/// <summary>
		/// Is this atom visible within the current parent and all ancestors, up to the MainWindow heirarchy?
		/// </summary>
		public bool IsVisible()
		{
			// Walks up through the stored parent chain using each atom's own visibility flag.
			// Hidden grid cells are not taken into account here.
			if (!_visible)
			{
				return false;
			}
			if (_parent == null)
			{
				return true;
			}
			return _parent.IsVisible();
		}

		public bool Hidden
		{
			get {return !Visible;}
			set {Visible = !value;}
		}

		public bool Enabled
		{
			get
			{
				// Effective state: the atom is disabled if its own flag or any ancestor is
				// disabled. The setter compares against the own flag only, and OnEnabled passes
				// the change on to children.
				if (!_enabled)
				{
					return false;
				}
				return _parent == null ? true : _parent.Enabled;
			}
			set
			{
				if (_enabled != value)
				{
					_enabled = value;
					OnEnabled(_enabled);
					if (_visible)
					{
						Invalidate();
					}
					NotifyScanChange();
				}
			}
		}

		public bool Scannable
		{
			get { return _scannable; }
			set { _scannable = value; }
		}

		public bool Disabled
		{
			get
			{
				return !Enabled;
			}
			set
			{
				Enabled = !value;
			}
		}

		public bool Locked
		{
			get { return _locked; }
			set
			{
				// Locking also sends the atom to the back of its parent's z order. Unlocking does
				// not move it back.
				_locked = value;
				if (_locked)
				{
					SendToBack();
				}
			}
		}

		public int ScanOrder
		{
			get { return _scanOrder; }
			set { _scanOrder = value; }
		}

		public GroupScanType GroupScanType
		{
			get { return _groupScanType; }
			set { _groupScanType = value; }
		}

		public virtual bool Selected
		{
			get;
			set;
		}

		public bool MouseCapture
		{
			get
			{
				// Capture is held by the main window as a single atom reference. Assigning false
				// clears it even when another atom currently holds it.
				if (_mainWindow == null || _mainWindow.MouseCapture != this)
				{
					return false;
				}
				return true;
			}
			set
			{
				if (_mainWindow != null)
				{
					_mainWindow.MouseCapture = value ? this : null;
				}
			}
		}

		public bool Focus
		{
			get
			{
				// Like MouseCapture, focus is one reference kept on the main window, and assigning
				// false clears it whoever holds it.
				if (_mainWindow == null || _mainWindow.Focus != this)
				{
					return false;
				}
				return true;
			}
			set
			{
				if (_mainWindow != null)
				{
					_mainWindow.Focus = value ? this : null;
				}
			}
		}

		public ScriptEvents Events
		{
			get
			{
				return _events;
			}
			set
			{
				// Callers such as Save, DiscoverExportDependencies and the event dispatch read
				// _events without a null check, so null is rejected here.
				if (value == null)
				{
					throw new NullReferenceException("Events cannot be null.");
				}
				_events = value;
			}
		}

		public IAtomDC DC
		{
			// Throws when no main window is attached.
			get { return _mainWindow.DC; }
		}

		public void ForceReLayout()
		{
			// Causes TransformChanged() to be called with Position and Size specified so that the parent
			// can do any required layout changes.
			TransformChanged( AtomTransformType.Position | AtomTransformType.Size );
		}

		public bool LayoutPending
		{
			// True only while layout is disabled, whether or not any layout change has actually
			// been deferred.
			get { return !_layoutEnabled; }
		}

		public bool LayoutEnabled
		{
			get { return _layoutEnabled; }
			// Disabling layout clears the pending flag. Re-enabling it runs OnUpdateLayout once if
			// PendLayout was called in between, so several changes made while disabled cost a
			// single layout pass.
			set
			{
				if (_layoutEnabled == value)
				{
					return;
				}
				_layoutEnabled = value;
				if (!_layoutEnabled)
				{
					_layoutChanged = false;
				}
				if (_layoutEnabled && _layoutChanged)
				{
					OnUpdateLayout();
				}
			}
		}

		public bool IgnoreInLayout
		{
			get
			{
				return _ignoreInLayout;
			}
			set
			{
				// A change makes the parent lay out its children again, because this flag decides
				// whether the atom takes part in that layout.
				if( value != _ignoreInLayout )
				{
					_ignoreInLayout = value;
					Parent?.LayoutChildren();
				}
			}
		}

		public bool IsAtomDragging
		{
			get;
			set;
		}

		public Point GridLocation
		{
			get;
			set;
		}

		public virtual ThemeSubClassIdRef SubClassId
		{
			get
			{
				// The theme-backed properties from here on read and write _propHelper directly and
				// need it to be non-null.
				return _propHelper.SubClassId;
			}
			set
			{
				_propHelper.SubClassId = value;
			}
		}

		public virtual ThemeEnumRef<ShapeType> Shape
		{
			get
			{
				return _propHelper.Shape;
			}
			set
			{
				_propHelper.Shape = value;
				PendLayout();
			}
		}

		/// <summary>
		/// Returns the native pixel size of the Normal-state background image, or Size.Empty when
		/// there is no background image or no Normal image.
		/// </summary>
		public virtual Size GetImageSize()
		{
			if (_bkgImage == null || !_bkgImage.HasStateImage(ControlState.Normal))
			{
				return Size.Empty;
			}
			SymbolReference curImg = _bkgImage.GetSymbolRef(AtomImageType.Normal);
			return new Size(curImg.NativeWidth, curImg.NativeHeight);
		}

		public SymbolReference GetBkgImage(AtomImageType type)
		{
			if (_bkgImage == null)
			{
				return null;
			}
			return _bkgImage.GetSymbolRef(type);
		}

		public void SetBkgImage(AtomImageType type, SymbolReference image)
		{
			// A null image clears only the given state's slot and never creates an AtomImage. A
			// non-null image creates the AtomImage on first use. Either way the atom is
			// invalidated.
			if (image == null)
			{
				if (_bkgImage != null)
				{
					_bkgImage.SetSymbolRef(type, null);
				}
			}
			else
			{
				if (_bkgImage == null)
				{
					_bkgImage = new AtomImage();
				}
				_bkgImage.SetSymbolRef(type, image);
			}
			Invalidate();
		}

		public SymbolReference BkgImage
		{
			get {return GetBkgImage(AtomImageType.Normal);}
			set {SetBkgImage(AtomImageType.Normal, value);}
		}

		public SymbolReference BkgImagePressed
		{
			get {return GetBkgImage(AtomImageType.Pressed);}
			set {SetBkgImage(AtomImageType.Pressed, value);}
		}

		public SymbolReference BkgImageHot
		{
			get {return GetBkgImage(AtomImageType.Hot);}
			set {SetBkgImage(AtomImageType.Hot, value);}
		}

		public AtomImageWrap BkgImageWrap
		{
			get
			{
				if (_bkgImage == null)
				{
					// Without a background image the wrap mode reports Stretch. Setting it creates
					// an empty AtomImage to hold the mode.
					return AtomImageWrap.Stretch;
				}
				return _bkgImage.ImageWrap;
			}
			set
			{
				if (_bkgImage == null)
				{
					_bkgImage = new AtomImage();
				}
				_bkgImage.ImageWrap = value;
				Invalidate();
			}
		}

		public virtual ThemeColorRef BgColor
		{
			get {return _propHelper.BgColor;}
			set {_propHelper.BgColor = value;}
		}

		public virtual ThemeEnumRef<ThemeGradient> BgGradient
		{
			get { return _propHelper.BgGradient; }
			set { _propHelper.BgGradient = value; }
		}

		public virtual ThemeColorRef BgGradientColor
		{
			get { return _propHelper.BgGradientColor; }
			set { _propHelper.BgGradientColor = value; }
		}

		public virtual ThemeColorRef BorderColor
		{
			get {return _propHelper.BorderColor;}
			set {_propHelper.BorderColor = value;}
		}

		public virtual ThemeIntRef BorderWidth
		{
			get {return _propHelper.BorderWidth;}
			set
			{
				_propHelper.BorderWidth = value;
				PendLayout();
			}
		}

		public virtual ThemeEnumRef<ThemeLineStyle> BorderStyle
		{
			get {return _propHelper.BorderStyle;}
			set {_propHelper.BorderStyle = value;}
		}

		public virtual FontDescr Font
		{
			// Builds a new FontDescr from the theme family, size and style on every read, so
			// changing the returned object does not change the atom.
			get {return new FontDescr((String)_propHelper.FontFamily, (int)_propHelper.FontSize, _propHelper.FontStyle.CurVal);}
			set { SetThemePropFont(_propHelper, value); }
		}

		public virtual Color TextColor
		{
			get {return (Color)_propHelper.FontColor;}
			set {_propHelper.FontColor = value;}
		}

		public virtual Color TextBackgroundColor
		{
			get
			{
				return (Color)_propHelper.FontBgColor;
			}
			set {_propHelper.FontBgColor = value;}
		}
		// Transformation matrix of this atom relative to the MainWindow(DC).
		public AtomMatrix ScreenMatrix
		{
			get {return _screenMatrix;}
		}

		// Transformation matrix of this atom relative to its parent.
		public AtomMatrix LocalClientMatrix
		{
			get {return _localClientMatrix;}
		}

		// Transformation matrix of this atom relative to its parent.
		public AtomMatrix LocalMatrix
		{
			get {return _localMatrix;}
		}

		/// <summary>
		/// Sets geometry with zero-second moves of the position and size animations only. There is
		/// no minimum-size clamp, no TransformChanged and no padding update, which suits Load and
		/// CopyOrClone, where the matrices are rebuilt later.
		/// </summary>
		protected Rectangle _boundingBox
		{
			get
			{
				return new Rectangle(Position, Size);
			}
			set
			{
				_animPos.MoveTo(value.Location, 0, 0);
				_animSize.MoveTo(new PointF(value.Width, value.Height), 0, 0);
			}
		}

		public Rectangle BoundingBox
		{
			get
			{
				return new Rectangle(Position, Size);
			}
			set
			{
				Rectangle rect = value;
				// Width and height are raised to _minimumSize (10 by default), so an atom can
				// always still be resized with the mouse.
				if (rect.Width < _minimumSize)
				{
					rect.Width = _minimumSize;
				}
				if (rect.Height < _minimumSize)
				{
					rect.Height = _minimumSize;
				}

				_animPos.MoveTo(rect.Location, 0, 0);
				_animSize.MoveTo(new PointF(rect.Width, rect.Height), 0, 0);
				TransformChanged( AtomTransformType.Position | AtomTransformType.Size );

				NotifyScanChange();

				// Padding is recomputed as the gaps between this rectangle and the parent's client
				// rectangle. For example, with a parent client rectangle of (0,0,200,100) and rect
				// (10,20,50,30), padding becomes Left 10, Top 20, Right 140, Bottom 50.
				if( _parent != null )
				{
					Rectangle rect2 = _parent.ClientRect;
					_padding.Left = rect.Left;
					_padding.Top = rect.Top;
					_padding.Right = rect2.Right - rect.Right;
					_padding.Bottom = rect2.Bottom - rect.Bottom;
				}
			}
		}

		public override Point Position
		{
			get { return base.Position; }
			set
			{
				// The base class stores the position, and the override then rebuilds the matrices
				// and tells the parent.
				base.Position = value;
				TransformChanged( AtomTransformType.Position );
			}
		}

		public override PointF Scale
		{
			get { return base.Scale; }
			set
			{
				// Scale is applied as a zero-second ScaleTo animation before the transform is
				// recomputed.
				ScaleTo( value, 0, 0 );
				TransformChanged( AtomTransformType.Scale );
			}
		}

		public override float Rotation
		{
			get { return base.Rotation; }
			set
			{
				base.Rotation = value;
				TransformChanged( AtomTransformType.Rotation );
			}
		}

		public String LCLID
		{
			get { return _lclId; }
			set { _lclId = value; }
		}

		public AtomTransformType SetTransform(Point? offset, PointF? scale)
		{
			return SetTransform(offset, scale, null, null, null);
		}

		/// <summary>
		/// Applies only the components that are supplied and differ from the current values, and
		/// returns a mask of what changed. Base setters are used so that TransformChanged runs once
		/// for the whole set instead of once per component. For example, if only the scale differs,
		/// the result is AtomTransformType.Scale.
		/// </summary>
		public AtomTransformType SetTransform(Point? offset, PointF? scale, float? rotation = null, Point? position = null, Size? size = null)
		{
			AtomTransformType eType = 0;
			if (position.HasValue && position != Position)
			{
				eType |= AtomTransformType.Position;
				base.Position = position.Value;
			}
			if (offset.HasValue && offset != Offset)
			{
				eType |= AtomTransformType.Offset;
				_animOffset.MoveTo(offset.Value, 0, 0);
			}
			if (scale.HasValue && scale != Scale)
			{
				eType |= AtomTransformType.Scale;
				base.Scale = scale.Value;
			}
			if (size.HasValue && size != Size)
			{
				eType |= AtomTransformType.Size;
				_animSize.MoveTo(new PointF(size.Value.Width, size.Value.Height), 0, 0);
			}
			if (rotation.HasValue && rotation != Rotation)
			{
				eType |= AtomTransformType.Rotation;
				base.Rotation = rotation.Value;
			}
			if (eType != 0)
			{
				TransformChanged( eType );
			}
			return eType;
		}

		public Size Size
		{
			get
			{
				// The animated size is a PointF. It is rounded to whole pixels, X giving the width
				// and Y the height.
				Point sz = Point.Round(_animSize.Current);
				return new Size(sz.X, sz.Y);
			}
			set
			{
				_animSize.MoveTo(new PointF(value.Width, value.Height), 0, 0);
				TransformChanged( AtomTransformType.Size );
			}
		}

		public Point Offset
		{
			get
			{
				return Point.Round(_animOffset.Current);
			}
			set
			{
				_animOffset.MoveTo(value, 0, 0);
				TransformChanged( AtomTransformType.Offset );
			}
		}

		public Point Scroll
		{
			get
			{
				return Point.Round(_animScroll.Current);
			}
			set
			{
				// Scrolling does not move this atom. Each child's UpdateTransform adds its
				// parent's Scroll to its translation, so the children are the ones whose
				// transforms are refreshed.
				_animScroll.MoveTo(value, 0, 0);

				if (HasChildren)
				{
					ReadOnlyCollection<Atom> children = ((AtomOpen)this).Children;
					if (children == null || children.Count == 0)
					{
						return;
					}
					foreach (Atom child in children)
					{
						child.TransformChanged(AtomTransformType.Scroll);
					}
				}
			}
		}

		public MpsFolder ProjectFolder
		{
			get
			{
				// The folder comes from the containing page's PageRecord. It is null when the atom
				// is not under a Page.
				Page parentPage = PageOf();

				if (parentPage != null && parentPage.PageRecord != null)
					return parentPage.PageRecord;

				return null;
			}
		}

		//
		// Constructors / Destructors
		//

		private readonly String _currentVersion = "1.0";
		/// <summary>
		/// The minimum size is enforced by the BoundingBox setter, by Load and by the instance form
		/// of ResizeRect. Scan order -1 is also what a clone receives, and host overrides start
		/// with every flag set.
		/// </summary>
		protected int _minimumSize = 10;
		protected int _scanOrder = -1;
		protected HostOverrideFlags _hostOverrideFlags = HostOverrideFlags.All;
		protected String _lclId = String.Empty;

		/// <summary>
		/// Being private, this keeps derived classes from skipping the MainWindow constructor that
		/// sets up the matrices, animations and events.
		/// </summary>
		private Atom()
		{
		}

		protected Atom(MainWindow mainWindow)
		{
			// Handle case of MainWindow creation.
			if (mainWindow == null)
			{
				// A null main window means the atom being built is the main window itself, so it
				// refers to itself.
				mainWindow = this as MainWindow;
			}

			GenerateUniqueId(false);

			_mainWindow = mainWindow;

			AtomRenderer = AtomRendererFactory.Create(this);

			_animScroll = new Animation();
			_animSize = new Animation();
			_animOffset = new Animation();

			_localMatrix = new AtomMatrix();

			_localClientMatrix = new AtomMatrix();

			_screenMatrix = new AtomMatrix();

			_events = new ScriptEvents(this);

			_visible = true;
			_enabled = true;
			_scannable = true;

			_layoutEnabled = true;

			// New atoms start selectable, editable, modifiable, movable, saveable and sizable.
			// OnSetParent later adds or removes TopLevel.
			Capabilities = Capability.Selectable | Capability.Editable | Capability.Modifiable | Capability.Movable | Capability.Saveable | Capability.Sizable;
			_customProperties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			// The theme helper exists only when an AppMngr can be reached through the main window.
			// Without one, the theme-backed properties cannot be used.
			if (AppMngr != null)
			{
				_propHelper = new ThemePropHelper(this, AppMngr.DefaultTheme, ClassType, new ThemeSubClassId(ThemeSubClassGroup.System, 0, 0));
			}
		}

		#region Public Methods

		public void Hide()
		{
			Visible = false;
		}

		public void Show()
		{
			Visible = true;
		}

		public void Enable()
		{
			Enabled = true;
		}

		public void Disable()
		{
			Enabled = false;
		}

		public void BringToFront()
		{
			if (_parent == null)
			{
				return;
			}
			// Asks the parent for the largest possible z order. The parent's SetZOrderOfChild
			// decides the actual slot.
			_parent.SetZOrderOfChild(this, Int32.MaxValue);
		}

		public void SendToBack()
		{
			if (_parent == null)
			{
				return;
			}
			_parent.SetZOrderOfChild(this, 0);
		}

		public void BringUp()
		{
			if (_parent == null)
			{
				return;
			}
			// Moves one step up or down relative to the current z order. BringUp and SendDown do
			// nothing without a parent.
			int zorder = _parent.GetZOrderOfChild(this);
			_parent.SetZOrderOfChild(this, ++zorder);
		}

		public void SendDown()
		{
			if (_parent == null)
			{
				return;
			}
			int zorder = _parent.GetZOrderOfChild(this);
			_parent.SetZOrderOfChild(this, --zorder);
		}

		public virtual void MoveBy(Point offset)
		{
			// Turns the relative offset into an absolute position before moving. For example, an
			// atom at (10,10) moved by (5,-3) ends at (15,7).
			offset.X += Position.X;
			offset.Y += Position.Y;
			Move(offset);
		}

		public virtual void Move(Point point)
		{
			Rectangle rect = BoundingBox;
			rect.X = point.X;
			rect.Y = point.Y;
			UpdateBoundingBox(rect);
		}

		public virtual void Resize(int width, int height)
		{
			UpdateBoundingBox(new Rectangle(Position.X, Position.Y, width, height));
		}

		/// <summary>
		/// Invalidates before and after the change so that both the old and the new screen areas
		/// are repainted. AfterResize runs between them so an owner sees the new bounds.
		/// </summary>
		public void UpdateBoundingBox(Rectangle rect)
		{
			Invalidate();
			BoundingBox = rect;
			AfterResize();
			Invalidate();
		}

		public virtual bool DoesTheTextFit(int inSoManyLines)
		{
			return false;
		}

		public virtual void ResizeBoundingBox(Rectangle rect)
		{
			BoundingBox = rect;
		}

		/// <summary>
		/// Builds the local matrix by scaling, then rotating about the scaled centre, then
		/// translating by position plus offset plus the parent's scroll. The client matrix is the
		/// local matrix with the client-rectangle origin applied first. For example, size 100x40 at
		/// scale (2,1) rotates about (100,20).
		/// </summary>
		public void UpdateTransform()
		{
			Point scroll;
			scroll = new Point();
			if (_parent != null)
			{
				scroll = _parent.Scroll;
			}
			Point center;
			center = new Point((int)(Size.Width * Scale.X / 2), (int)(Size.Height * Scale.Y / 2));
			//
			//Local atom
			//

			_localMatrix.Reset();
			_localMatrix.Scale(Scale.X, Scale.Y, AtomMatrixOrder.Append);
			_localMatrix.RotateAt(Rotation, center, AtomMatrixOrder.Append);
			_localMatrix.Translate(Position.X + Offset.X + scroll.X, Position.Y + Offset.Y + scroll.Y, AtomMatrixOrder.Append);

			Rectangle clientRect = ClientRect;
			//
			//Local client atom
			//

			_localClientMatrix.Reset();
			_localClientMatrix.Multiply(_localMatrix, AtomMatrixOrder.Prepend);
			_localClientMatrix.Translate(clientRect.X, clientRect.Y, AtomMatrixOrder.Prepend);
		}

		public void LocalToScreen(ref Point pPoint)
		{
			MapPoint(this, false, null, false, ref pPoint);
		}

		public void LocalToScreen(ref Rectangle pRect)
		{
			MapRect(this, false, null, false, ref pRect);
		}

		/// <summary>
		/// Maps the four local corners to screen space and takes their bounding box, so rotation
		/// gives a larger, axis-aligned rectangle.
		/// </summary>
		public Rectangle ScreenRect
		{
			get
			{
				Rectangle rect = LocalRect;
				MapRect(this, false, null, false, ref rect);
				return rect;
			}
		}
		public void ClientToScreen(ref Point pPoint)
		{
			MapPoint(this, true, null, false, ref pPoint);
		}

		public void ClientToScreen(ref Rectangle pRect)
		{
			MapRect(this, true, null, false, ref pRect);
		}

		public void ScreenToLocal(ref Point pPoint)
		{
			MapPoint(null, false, this, false, ref pPoint);
		}

		public void ScreenToLocal(ref Rectangle pRect)
		{
			MapRect(null, false, this, false, ref pRect);
		}

		public void ScreenToClient(ref Point pPoint)
		{
			MapPoint(null, false, this, true, ref pPoint);
		}

		public void ScreenToClient(ref Rectangle pRect)
		{
			MapRect(null, false, this, true, ref pRect);
		}

		public void ClientToParent(ref Point pPoint)
		{
			MapPoint(this, true, _parent, false, ref pPoint);
		}

		public void ClientToParent(ref Rectangle pRect)
		{
			MapRect(this, true, _parent, false, ref pRect);
		}

		public void ParentToClient(ref Point pPoint)
		{
			MapPoint(_parent, false, this, true, ref pPoint);
		}

		public void ParentToClient(ref Rectangle pRect)
		{
			MapRect(_parent, false, this, true, ref pRect);
		}

		/// <summary>
		/// Subtracts only the client-rectangle origin. No matrix is used, so this is valid only
		/// within the atom's own unscaled local space.
		/// </summary>
		public Point LocalToClient(Point point)
		{
			Rectangle rect = ClientRect;
			point.X -= rect.X;
			point.Y -= rect.Y;
			return point;
		}

		public Point ClientToLocal(Point point)
		{
			Rectangle rect = ClientRect;
			point.X += rect.X;
			point.Y += rect.Y;
			return point;
		}

		public bool ResizeRect(Rectangle rectOld, out Rectangle rectNew, ref Point offset, ResizeMode resizeMode, bool bConstrained)
		{
			return ResizeRect(rectOld, out rectNew, ref offset, resizeMode, bConstrained, _minimumSize);
		}

		public virtual bool ContainsLocalPoint(Point point)
		{
			return LocalRect.Contains(point);
		}

		/// <summary>
		/// The point is taken in the parent's local space, not its client space, because the
		/// inClient argument passed for the parent is false.
		/// </summary>
		public bool ContainsParentPoint(Point point)
		{
			MapPoint(_parent, false, this, false, ref point);
			return ContainsLocalPoint(point);
		}

		public bool ContainsScreenPoint(Point point)
		{
			MapPoint(null, false, this, false, ref point);
			return ContainsLocalPoint(point);
		}

		public virtual bool IntersectsWithScreenRect(Rectangle rect)
		{
			return ScreenRect.IntersectsWith(rect);
		}

		/// <summary>
		/// Allows locked atoms but requires Selectable, and it discards a hit whose CanExecute
		/// returns false instead of looking for another candidate.
		/// </summary>
		public Atom SelectionHitTest(Point point, ref Point pOffset, HitTestContext hitTestContext)
		{
			bool bCancel;
			Atom atom = HitTest(point, ref pOffset, Capability.Selectable | Capability.HitTestAllowLocked, hitTestContext, null, out bCancel);

			if (atom != null && !atom.CanExecute())
				return null;

			return atom;
		}

		public Atom HitTest(Point point, Capability eCapabilities, HitTestContext hitTestContext)
		{
			bool bCancel;
			Point pOffset = new Point(0, 0);
			return HitTest(point, ref pOffset, eCapabilities, hitTestContext, null, out bCancel);
		}

		public Atom HitTest(Point point, ref Point pOffset, Capability eCapabilities, HitTestContext hitTestContext)
		{
			bool bCancel;
			return HitTest(point, ref pOffset, eCapabilities, hitTestContext, null, out bCancel);
		}

		public Atom HitTest(Point point, ref Point pOffset, Capability eCapabilities, HitTestContext hitTestContext, AtomCallbackDelegate verifyCallback)
		{
			bool bCancel;
			return HitTest(point, ref pOffset, eCapabilities, hitTestContext, verifyCallback, out bCancel);
		}

		/// <summary>
		/// Recursive point hit test. The screen point is passed unchanged to every child, because
		/// each atom maps it into its own space. A child that returns cancel stops the search among
		/// its siblings. pOffset receives the hit point in the matched atom's local coordinates.
		/// </summary>
		private Atom HitTest(Point point, ref Point pOffset, Capability eCapabilities, HitTestContext hitTestContext, AtomCallbackDelegate verifyCallback, out bool cancel)
		{
			cancel = false;

			// If in hidden cell, return null.
			if (InHiddenCell)
			{
				return null;
			}

			// If disabled and not hittesting disabled, return null
			if ((eCapabilities & Capability.HitTestAllowDisabled) == 0 && !_enabled)
			{
				return null;
			}

			// If hidden and not hittesting hidden, return null.
			if ((eCapabilities & Capability.HitTestAllowHidden) == 0 && !_visible)
			{
				return null;
			}

			// If locked and not hittesting locked, return null.
			if ((eCapabilities & Capability.HitTestAllowLocked) == 0 && _locked)
			{
				return null;
			}

			// Test the point.
			Point pTestPoint = point;
			// Maps from screen space into this atom's local space, undoing rotation, scale, scroll
			// and offset.
			MapPoint( null, false, this, false, ref pTestPoint );
			if (!ContainsLocalPoint(pTestPoint))
			{
				return null;
			}
			bool inClientRegion = ClientRect.Contains(pTestPoint);

			// If NeedClientHit and point not in client rectangle, return null.
			if ((eCapabilities & Capability.HitTestClientRect) != 0 && !inClientRegion)
			{
				return null;
			}

			// If HitTest children ...
			bool hitTestChildren = HasHitTestChildren && inClientRegion;
			Atom atomMatch = null;
			Point pTestOffset;
			pTestOffset = new Point();
			// Variable needed for validating the capabilities of this atom
			Capability caps = eCapabilities & (Capability)0xffffff;
			bool passThrough = caps == Capability.None;
			bool bTest = false;
			if (Parent != null)
			{
				// A container can change what it requires of this child. If that filtering leaves
				// nothing from a non-empty request, HitTestAllFlags is required instead, and the
				// subset check below then needs every one of those bits.
				caps = Parent.FilterChildCaps(this, caps);
				if (!passThrough && caps == Capability.None)
				{
					caps = Capability.HitTestAllFlags;
				}
			}

			// Determine if this atom has the capability to satisfy the caps passed in
			if ((caps & Capabilities) == caps)
			{
				bTest = true;
			}

			if (hitTestChildren)
			{
				// The TestFirstMask bits apply only at this level and are removed before
				// descending.
				Capability childCapabilities = eCapabilities & ~(Capability.TestFirstMask);
				ReadOnlyCollection<Atom> children = ((AtomOpen)this).HitTestChildren;

				// Must go through children in reverse z-order.
				for (int i = children.Count - 1; i >= 0; i--)
				{
					Atom child = children[i];
					if (ShouldHitTestChild(child))
					{
						// set the pTestOffset depending on if we're relative to the main window or a parent atom
						bool tempCancel;
						Atom atomTemp = child.HitTest(point, ref pTestOffset, childCapabilities, hitTestContext, verifyCallback, out tempCancel);
						if (tempCancel)
						{
							break;
						}

						if (atomTemp != null)
						{
							atomMatch = atomTemp;
							break;
						}
					}
				}
			}

			// Determine if the hit point was actually on this atom and we're not forcing a passthrough.
			bool hit = (bTest && atomMatch == null && ((eCapabilities & Capability.HitTestIgnoreSelf) == 0)) ? true : false;

			// If we are satisfied with this AtomHit, then 
			//  if we have a test Hit function, check it.
			//  if we pass the optional test, then we have a match.
			if (hit && verifyCallback != null && !verifyCallback(this))
			{
				hit = false;
			}

			// If Capability.TopLevel and HitTest not found, cancel.
			if (atomMatch == null && !hit && (Capabilities & Capability.TopLevel) != 0)
			{
				cancel = true;
			}

			if (hit)
			{
				atomMatch = this;
				pTestOffset.X = pTestPoint.X;
				pTestOffset.Y = pTestPoint.Y;
			}

			pOffset = pTestOffset;
			return atomMatch;
		}

		/// <summary>
		/// Counts the atoms selected by a screen rectangle. When bCrossing is false an atom must
		/// lie fully inside the rectangle; when it is true, touching is enough. An optional
		/// callback can veto each counted atom.
		/// </summary>
		public int HitTest(Rectangle rect, Capability eCapabilities, bool bCrossing, AtomCallbackDelegate callback)
		{
			// If in hidden cell, return 0.
			if (InHiddenCell)
			{
				return 0;
			}

			// If disabled and not hittesting disabled, return 0
			if ((eCapabilities & Capability.HitTestAllowDisabled) == 0 && !_enabled)
			{
				return 0;
			}

			// If hidden and not hittesting hidden, return null.
			if ((eCapabilities & Capability.HitTestAllowHidden) == 0 && !_visible)
			{
				return 0;
			}

			// If locked and not hittesting locked, return null.
			if ((eCapabilities & Capability.HitTestAllowLocked) == 0 && _locked)
			{
				return 0;
			}

			int nMatches = 0;
			bool bTest = false;

			Rectangle rcScreen = ScreenRect;
			// Is this object inside the dragBox
			bool intersects = rect.Contains(rcScreen);

			if ((bCrossing && IntersectsWithScreenRect(rect)) || (!bCrossing && intersects))
			{
				// Variable needed for validating the capabilities of this atom
				Capability caps = eCapabilities & (Capability)0xffffff;
				bool passThrough = caps == Capability.None;
				if (Parent != null)
				{
					caps = Parent.FilterChildCaps(this, caps);
					if (!passThrough && caps == Capability.None)
					{
						caps = Capability.HitTestAllFlags;
					}
				}
				if ((eCapabilities & Capability.HitTestIgnoreSelf) == 0 && (caps & Capabilities) == caps)
				{
					// In crossing mode, an atom whose own screen rectangle encloses the whole
					// selection rectangle is not counted yet. It is counted at the end only if
					// none of its children matched, so a click-sized drag inside a container
					// selects the child rather than the container.
					if (bCrossing && rcScreen.Contains(rect))
					{
						bTest = true;
					}
					else if (callback == null || (callback != null && callback(this)))
					{
						nMatches++;
					}
				}
			}

			// Don't worry about the client rect at this point!! We need to find all of the atoms 
			// selected by the given rectangle.

			bool hitTestChildren = HasChildren;
			// Children are examined only when the selection rectangle lies wholly inside this atom
			// and does not enclose it. An enclosed atom is taken as a whole, and a rectangle that
			// only partly overlaps cannot lie inside any child.
			if (intersects || !rcScreen.Contains(rect))
			{
				hitTestChildren = false;
			}

			if (hitTestChildren)
			{
				Capability childCapabilities = eCapabilities & ~(Capability.TestFirstMask);
				ReadOnlyCollection<Atom> children = ((AtomOpen)this).Children;

				// Must go through children in reverse z-order.
				for (int i = children.Count - 1; i >= 0; i--)
				{
					Atom child = children[i];
					if (ShouldHitTestChild(child))
					{
						nMatches += child.HitTest(rect, childCapabilities, bCrossing, callback);
					}
				}
			}
			if (bTest && nMatches == 0)
			{
				if (callback == null || (callback != null && callback(this)))
				{
					nMatches++;
				}
			}
			return nMatches;
		}

		/// <summary>
		/// Walks the list in order and stops at this atom or at one of its ancestors, so only
		/// entries before them can occlude it. It returns true when one of those earlier entries'
		/// screen rectangles fully contains this atom's screen rectangle.
		/// </summary>
		protected virtual bool isOccluded(List<Atom> occludeList)
		{
			if (occludeList == null || occludeList.Count <= 0)
				return false;

			foreach (Atom testAtom in occludeList)
			{
				if (testAtom == this)
					break;

				if (HasAncestor(testAtom, true))
					break;

				if (testAtom.ScreenRect.Contains(ScreenRect))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Finds the deepest scan group under a screen point, trying children topmost first.
		/// Visibility, enablement and lock state are not checked here.
		/// </summary>
		public Atom ScanGroupHitTest(Point point)
		{
			if (!HasHitTestChildren)
			{
				return null;
			}

			// Test the point.
			Point pTestPoint = point;
			MapPoint(null, false, this, false, ref pTestPoint);
			if (!ContainsLocalPoint(pTestPoint))
			{
				return null;
			}

			Atom atomMatch = null;

			ReadOnlyCollection<Atom> children = ((AtomOpen)this).HitTestChildren;
			for (int i = children.Count - 1; i >= 0; i--)
			{
				atomMatch = children[i].ScanGroupHitTest(point);
				if (atomMatch != null)
				{
					break;
				}
			}

			if (atomMatch != null)
			{
				return atomMatch;
			}

			if (IsScanGroup(ScreenModelFlags.Selectable))
			{
				return this;
			}

			return null;
		}

		/// <summary>
		/// Only containers can be scan groups: drop targets when drag-target scanning is asked for,
		/// or containers that accept children but are not themselves selectable when selection
		/// scanning is asked for.
		/// </summary>
		public bool IsScanGroup(ScreenModelFlags flags)
		{
			if (!(this is AtomOpen))
				return false;

			if ( (flags & ScreenModelFlags.DragTarget) != 0 && _isTarget)
				return true;

			if ((flags & ScreenModelFlags.Selectable) != 0 &&
				!HasCapability(Capability.Selectable) && HasCapability(Capability.AcceptChildren))
			{ 
				return true;
			}

			return false;
		}

		/// <summary>
		/// Movable atoms count as scannable even without the Selectable capability.
		/// </summary>
		public bool IsScannable()
		{
			// Since this will be used for showing crawler on selected items, GroupAtoms will never be selected, so don't say they're scannable.
			if (HasCapability(Capability.Selectable) || _movableType != MovableObjectType.None)
			{
				return true;
			}
			return IsScanGroup(ScreenModelFlags.Selectable);
		}

		/// <summary>
		/// Appends screen-model items to modelList for scanning or dragging and returns an atom for
		/// a group-scanning caller to collect, which may be null. The flags choose whether the
		/// model is built for selection, drag sources or drop targets, and GroupScan collapses
		/// subtrees into their groups.
		/// </summary>
		public virtual Atom AddToScreenModel(Atom target, List<IScreenModelItem> modelList, List<Atom> occludeList, Capability eCapabilities, ScreenModelFlags flags, Atom dragAtom)
		{
			// If disabled and not hittesting disabled, return null, test fails
			if ((eCapabilities & Capability.HitTestAllowDisabled) == 0 && !Enabled)
			{
				return null;
			}

			// If hidden and not hittesting hidden, return null, test fails.
			if ((eCapabilities & Capability.HitTestAllowHidden) == 0 && !Visible)
			{
				return null;
			}

			// If locked and not hittesting locked, return null, test fails.
			if ((eCapabilities & Capability.HitTestAllowLocked) == 0 && _locked)
			{
				return null;
			}

			// The things in the occlude list are going to occlude the children of this atom, however, 
			// they wont occlude the actual atom in the occlude list.
			// If this atom is occluded by something else, we don't add this atom, its
			// children atom, but we do continue testing children for groups (below)
			if (isOccluded(occludeList))
				return null;

			// Variable needed for validating the capabilities of the given target atom
			Capability caps = eCapabilities & (Capability)0xffffff;
			bool bTest = false;
			bool passThrough = caps == Capability.None;
			bool isScanning = MainWindowHost != null && (MainWindowHost.InputType == InputMethodType.Scanning);
			// The target atom itself is evaluated only when drop targets are being modelled.
			// Otherwise only its descendants are considered.
			if ((target != this) || (flags & ScreenModelFlags.DragTarget) != 0)
			{
				if (Parent != null)
				{
					caps = Parent.FilterChildCaps(this, caps);
					if (!passThrough && caps == Capability.None)
					{
						caps = Capability.HitTestAllFlags;
					}
				}
				bool bModel = false;
				if (passThrough || (caps & Capabilities) == caps)
				{
					if ((flags & ScreenModelFlags.DragSource) != 0 && _movableType != MovableObjectType.None && HasCapability(Capability.Selectable))
					{
						// If it can be dragged, then the real scan group is the parent!
						bModel = true;
					}
					else if ((flags & ScreenModelFlags.DragTarget) != 0 && _isTarget && 
						(!isScanning || (isScanning && _targetScanType != AtomTargetScanType.Disable)))
					{
						// A drop target qualifies only if it would accept the atom being dragged.
						// With no drag atom, every target qualifies.
						bModel = dragAtom == null || CanAddChild(dragAtom);
					}
					else if ((flags & ScreenModelFlags.Selectable) != 0 && HasCapability(Capability.Selectable) && CanExecute())
					{
						bModel = true;
					}
				}

				if (bModel)
				{
					// With group scanning, a qualifying atom returns itself straight away so the
					// enclosing group collects it. The exception is a drag target that is the
					// target itself, which goes on to test its children and add itself.
					if ((flags & ScreenModelFlags.GroupScan) != 0)
					{
						// Simulate a HashHitTest() call for the drag target.  We need this 
						// basically for initial display and for re-asserting the display of the 
						// list when relements drop.
						if ((flags & ScreenModelFlags.DragTarget) != 0 &&
							(target == this))
						{
							bTest = true;
						}
						else
						{
							return this;
						}
					}

					// If this object has not occluded and added itself (or one of its children) or
					// this isn't a TopLevel group atom then it must test-positive.
					if ((flags & ScreenModelFlags.DragTarget) != 0 ||
						(!HasCapability(Capability.TopLevel)))
					{
						bTest = true;
					}
				}
			}

			Atom atomMatch = null;
			// Recurse even if atomMatch is found
			if (HasHitTestChildren)
			{
				Capability childCapabilities = eCapabilities & ~(Capability.TestFirstMask);
				ReadOnlyCollection<Atom> children = ((AtomOpen)this).HitTestChildren;

				// Must go through children in reverse z-order.
				for (int i = children.Count - 1; i >= 0; i--)
				{
					Atom pChild = children[i];
					Atom child = pChild.AddToScreenModel(target, modelList, occludeList, childCapabilities, flags, dragAtom);
					if (child != null)
					{
						// Children go straight into the model when this atom is the target, when
						// group scanning is off, or when this atom is TopLevel. Otherwise they are
						// collected: the first found child is returned, and a second one makes
						// this atom the result, so two or more candidates collapse into their
						// group.
						if ((target == this) || ((flags & ScreenModelFlags.GroupScan) == 0) || HasCapability(Capability.TopLevel))
						{
							if (((flags & ScreenModelFlags.DragTarget) != 0 && child.IsTarget &&
								(!isScanning || (isScanning && child.TargetScanType != AtomTargetScanType.Disable))) || 
								!child.HasCapability(Capability.TopLevel))
							{
								child.OnAddToScreenModel(modelList, flags, false);
							}
						}
						else
						{
							if (atomMatch == null)
							{
								atomMatch = child;
							}
							else
							{
								atomMatch = this;
								break;
							}
						}
					}
				}
			}

			// The atom adds itself after its children, so in the model list descendants come
			// before their ancestors.
			if (bTest)
			{
				OnAddToScreenModel( modelList, flags, target == this );
			}
			return atomMatch;
		}

		public virtual void Invalidate()
		{
			Invalidate(LocalRect);
		}

		/// <summary>
		/// Converts the local rectangle to screen space and passes it to the main window. Without a
		/// main window nothing is invalidated.
		/// </summary>
		public virtual void Invalidate(Rectangle rect)
		{
			if (_mainWindow == null)
			{
				return;
			}

			LocalToScreen(ref rect);
			_mainWindow.Invalidate(rect);
		}

		/// <summary>
		/// Shifts a client-space rectangle by the client origin so that Invalidate receives local
		/// coordinates.
		/// </summary>
		public void InvalidateClient(Rectangle rect)
		{
			Rectangle clientRect = ClientRect;
			rect.X += clientRect.X;
			rect.Y += clientRect.Y;

			Invalidate(rect);
		}

		/// <summary>
		/// prevState receives the DC state captured before clipping is reset and the client-space
		/// transform and size are installed. It is null, and the result is null, when there is no
		/// main window.
		/// </summary>
		public IAtomDC GetClientDC(out AtomDcState prevState)
		{
			if (_mainWindow == null)
			{
				prevState = null;
				return null;
			}

			IAtomDC dc = _mainWindow.DC;
			prevState = dc.GetState();

			Rectangle rect = ClientRect;
			LocalToScreen(ref rect);
			dc.ResetClipping();
			dc.SetClientSpace(_localClientMatrix, ClientRect.Size);
			return dc;
		}

		protected virtual bool WantHiddenBorder
		{
			get { return true; }
		}

		public virtual DrawResult Draw(IAtomDC dc)
		{
			// The screen matrix is passed by reference, so the renderer can replace the atom's
			// matrix.
			return AtomRenderer.Draw(dc, ref _screenMatrix);
		}

		public virtual Atom EditInPlace(EditInPlaceCmd eCmd, Point p)
		{
			return null;
		}

		public virtual bool EditInPlacePersists()
		{
			return true;
		}

		public virtual bool KeyCompletesEditInPlace(PelteMex.AtlasCore.Base.Input.KeyEventArgs e)
		{
			return false;
		}

		public virtual bool KeyCancelsEditInPlace(PelteMex.AtlasCore.Base.Input.KeyEventArgs e)
		{
			return false;
		}

		public virtual void DoSymbolateAll(bool changeMode)
		{
		}

		public virtual void DoDesymbolateAll(bool changeMode)
		{
		}

		/// <summary>
		/// These overloads fill in any missing highlight styles and colours from
		/// AppMngr.SettingsCache and end in the virtual six-argument form, which does nothing in
		/// the base class.
		/// </summary>
		public void ReadAndHighlightYourText(SoundFinishedCallback finishedCallback)
		{
			ReadAndHighlightYourText(AppMngr.SettingsCache.TextHighlightType, AppMngr.SettingsCache.TextHighlightStyle1, AppMngr.SettingsCache.TextHighlightColor1, 
									 AppMngr.SettingsCache.TextHighlightStyle2, AppMngr.SettingsCache.TextHighlightColor2, finishedCallback);
		}

		public void ReadAndHighlightYourText(TTSHighlightType hType, SoundFinishedCallback finishedCallback)
		{
			ReadAndHighlightYourText(hType, AppMngr.SettingsCache.TextHighlightStyle1, AppMngr.SettingsCache.TextHighlightColor1, finishedCallback);
		}

		public void ReadAndHighlightYourText(TTSHighlightType hType, TTSRangeHighlightType highlightStyle, Color highlightColor, SoundFinishedCallback finishedCallback)
		{
			ReadAndHighlightYourText(hType, highlightStyle, highlightColor, AppMngr.SettingsCache.TextHighlightStyle2, AppMngr.SettingsCache.TextHighlightColor2, finishedCallback);
		}

		public virtual void ReadAndHighlightYourText(TTSHighlightType hType, TTSRangeHighlightType highlightStyle1, Color highlightColor1, TTSRangeHighlightType highlightStyle2, Color highlightColor2, SoundFinishedCallback finishedCallback)
		{
		}

		public void SpeakText(SoundFinishedCallback finishedCallback)
		{
			// Speaks PropertySpeakText, which is null in the base class.
			this.MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, PropertySpeakText, true, null, finishedCallback);
		}

		// Returns true only if the given Atom has the specified capability.
		public bool HasCapability(Capability capability)
		{
			if ((Capabilities & capability) != capability)
			{
				return false;
			}
			return true;
		}

		// Returns true only if the given Atom has the specified capability.
		public bool HasCapability(Capability capability, bool recurse)
		{
			if (HasCapability(capability))
			{
				return true;
			}

			if (!HasChildren || !recurse)
			{
				return false;
			}
			ReadOnlyCollection<Atom> children = ((AtomOpen)this).Children;
			for (int i = 0; i < children.Count; i++)
			{
				if (children[i].HasCapability(capability, true))
				{
					return true;
				}
			}
			return false;
		}

		// Adds the given capability to the given object.  If the object already had 
		// the capability, nothing happens.
		public void AddCapabilities(Capability eCapabilities)
		{
			_capabilities |= eCapabilities;
		}

		//Removes the given capability from the given object.  If the object did not 
		//have the capability, nothing happens.
		public void RemoveCapabilities(Capability eCapabilities)
		{
			_capabilities &= ~eCapabilities;
		}

		// Get a reference to the page to which an atom is part.
		public Page PageOf()
		{
			if (this is Page)
				return this as Page;

			return _topAtom as Page;
		}

		public bool CanAddChild(Atom child)
		{
			if( child == null )
				return false;

			return CanAddChild( child, child.GetType() );
		}

		protected virtual bool CanAddChild(Atom child, System.Type type)
		{
			return false;
		}

		/// <summary>
		/// The path is the page's reference path, then "\A", then this atom's unique id. Without a
		/// page, the null path concatenates as empty, so only "\A" and the id remain.
		/// </summary>
		public virtual string GetRefPath()
		{
			Page page = PageOf();
			string path = null;

			if( page != null )
			{
				path = page.GetRefPath();
			}

			return path + @"\A" + _uniqueId;
		}

		// Returns true only if the given ancestor is an ancestor of the given object.
		public bool HasAncestor(Atom ancestor, bool recurse)
		{
			if (Parent == null)
			{
				return false;
			}
			if (Parent == ancestor)
			{
				return true;
			}

			return recurse && Parent.HasAncestor(ancestor, recurse);
		}

		/// <summary>
		/// Checks each step of the chain starting at this atom. Passing null returns true, because
		/// the walk eventually reaches an atom whose Parent is null.
		/// </summary>
		public bool IsDescendantOf(Atom ancestorAtom)
		{
			for (Atom parent = this; parent != null; parent = parent.Parent)
			{
				if (parent.Parent == ancestorAtom)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Identity by default. Containers override this to change what a child must offer to
		/// satisfy hit tests and screen-model queries.
		/// </summary>
		public virtual Capability FilterChildCaps(Atom childAtom, Capability eCapabilities)
		{
			return eCapabilities;
		}

		public virtual Capability FilterChildCapsForScripting(Atom childAtom, Capability eCapabilities)
		{
			return FilterChildCaps(childAtom, eCapabilities);
		}

		// Returns true if this Atom is a candidate for the given name, type, and match callback
		public bool IsMatch(String name, Type type, bool matchOnSubClass, AtomCallbackDelegate matchCallback)
		{
			Type thisType = GetType();

			if (name == null || (name != null && String.Equals(_name, name, StringComparison.OrdinalIgnoreCase)))
			{
				if (type == null || thisType == type || (matchOnSubClass && thisType.IsSubclassOf(type)))
				{
					if (matchCallback == null || matchCallback(this))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Keeps an existing id unless force is true, so ids survive repeated saves.
		/// </summary>
		public void GenerateUniqueId(bool force = false)
		{
			if (force || _uniqueId == null)
			{
				_uniqueId = Guid.NewGuid().ToString();
			}
		}

		//Locates an object by the given the unique internal ID.  For page atoms in 
		//particular, this method goes down the atom stack and compares GUIDs.  If 
		//a match is found,  a reference to that object is returned.  If no match is found, null is returned.
		// Seems to only be called to validate results of localqueries.
		public Atom FindUniqueId(String id)
		{
			if (_uniqueId == id)
			{
				return this;
			}
			if (HasChildren)
			{
				ReadOnlyCollection<Atom> children = ((AtomOpen)this).Children;
				for (int i = 0; i < children.Count; i++)
				{
					Atom atom = children[i].FindUniqueId(id);
					if (atom != null)
					{
						return atom;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Only Saveable children are descended into, so unsaved subtrees keep whatever ids they
		/// have.
		/// </summary>
		public bool RecursiveValidateUniqueId()
		{
			bool changesMade = false;
			if (!HasUniqueId())
			{
				// This needs to set to true because this only called from "Open"
				// and the unique ID, while valid at runtime, is really "new" on save.
				GenerateUniqueId(false);
				changesMade = true;
			}

			if (HasChildren)
			{
				ReadOnlyCollection<Atom> children = ((AtomOpen)this).Children;
				for (int i = 0; i < children.Count; i++)
				{
					if (children[i].HasCapability(Capability.Saveable))
					{
						changesMade |= children[i].RecursiveValidateUniqueId();
					}
				}
			}

			return changesMade;
		}

		/// <summary>
		/// The atom's current name is always valid. Any other name is valid only if no other atom
		/// on the same page, or under the main window when there is no page, already uses it,
		/// compared case-insensitively.
		/// </summary>
		public bool IsValidName(String testName)
		{
			if (testName == _name)
				return true;

			Atom pageAtom = (Atom)PageOf() ?? (Atom)_mainWindow;
			return !pageAtom.NameExistsRecursive(testName, this);
		}

		/// <summary>
		/// Normalises the name, then appends _1, _2 and so on to NameValidator's base name until
		/// the name is unused. For example, if "Button" is taken elsewhere and "Button_1" is also
		/// taken, the atom becomes "Button_2". Children are then validated the same way,
		/// recursively.
		/// </summary>
		public void ValidateName()
		{
			_name = NameValidator.FixupName(NameValidator.Type.Identifier, _name);
			Atom pageAtom = (Atom)PageOf() ?? (Atom)_mainWindow;
			if (pageAtom.NameExistsRecursive(_name, this))
			{
				if (_name == null)
				{
					_name = "unknown";
				}
				String prefix = NameValidator.BaseName(_name);
				int seqnum = 0;
				String newName = prefix;
				do
				{
					seqnum++;
					newName = String.Format("{0}_{1}", prefix, seqnum);
				} while (pageAtom.NameExistsRecursive(newName, null));
				_name = newName;
			}

			if (HasChildren)
			{
				ReadOnlyCollection<Atom> children = ((AtomOpen)this).Children;
				for (int i = 0; i < children.Count; i++)
				{
					children[i].ValidateName();
				}
			}
		}

		/// <summary>
		/// Resize and delete notifications go to the owning atom, if any, through its
		/// AfterOwnedAtomResized and BeforeOwnedAtomDeleted hooks.
		/// </summary>
		public virtual void AfterResize()
		{
			if (Owner != null)
			{
				Owner.AfterOwnedAtomResized(this);
			}
		}

		public virtual void AfterOwnedAtomResized(Atom atom)
		{
		}

		public virtual void BeforeDelete()
		{
			if (Owner != null)
			{
				Owner.BeforeOwnedAtomDeleted(this);
			}
		}

		public virtual void BeforeOwnedAtomDeleted(Atom atom)
		{
		}

		/// <summary>
		/// Captures the theme class, the subclass id and a clone of the theme properties. It needs
		/// a theme helper.
		/// </summary>
		public virtual AtomStyle CopyStyle()
		{
			return new AtomStyle
			{
				ThemeClass = ClassType,
				ThemeSubClassId = (ThemeSubClassId)SubClassId,

				ThemeProp = (ThemeProp) _propHelper.Clone()
			};
		}

		/// <summary>
		/// Layout is switched off while the style is applied, so the several property changes made
		/// by OnPasteStyle trigger at most one layout pass when the previous state is restored.
		/// </summary>
		public virtual void PasteStyle(AtomStyle style)
		{
			bool bWasLayoutEnabled = LayoutEnabled;
			LayoutEnabled = false;
			OnPasteStyle(style);
			LayoutEnabled = bWasLayoutEnabled;
		}

		public virtual void OnPasteStyle(AtomStyle style)
		{
			// A style is applied only to atoms of the same theme class. A style taken from another
			// kind of atom is ignored.
			if (style.ThemeClass.HasValue && style.ThemeClass == ClassType)
			{
				if (style.ThemeSubClassId.HasValue)
				{
					SubClassId = (ThemeSubClassIdRef)style.ThemeSubClassId.Value;
				}
				if (style.ThemeProp != null)
				{
					_propHelper.Copy(style.ThemeProp);
				}
			}
		}

		public virtual TextFormatting GetTextFormattingStyle()
		{
			if (_propHelper != null)
			{
				return _propHelper.GetTextFormatting();
			}
			else
			{
				return _mainWindow.Theme.DefaultTextFormatting;
			}
		}

		public virtual void ParentSubClassIdChanged()
		{
		}

		/// <summary>
		/// A helper whose class is MAX_THEME_CLASS, which is what the base ClassType gives, defers
		/// to the parent's helper, so such atoms use their container's theme properties.
		/// </summary>
		public virtual ThemePropHelper GetThemePropHelper()
		{
			if (_propHelper != null && _propHelper.SubClassId.ClassType == ThemeClassType.MAX_THEME_CLASS && _parent != null)
			{
				return _parent.GetThemePropHelper();
			}
			return _propHelper;
		}

		public virtual bool IsBlankButton()
		{
			return false;
		}

		public bool Modify()
		{
			return false;
		}

		public virtual Atom AtomToModify(Point pt)
		{
			return this;
		}

		public bool ModalStart()
		{
			return ModalStart(Color.Transparent);
		}

		/// <summary>
		/// Fails if the atom is already modal or if the main window refuses it. The flag changes
		/// only after the main window accepts, and ModalEnd raises ModalEnded only after a
		/// successful removal.
		/// </summary>
		public bool ModalStart(Color overlayColor)
		{
			if (_modal)
			{
				return false;
			}
			if (_mainWindow != null && _mainWindow.ModalAdd(this, overlayColor))
			{
				_modal = true;
				return true;
			}
			return false;
		}

		public bool ModalEnd()
		{
			if (!_modal)
			{
				return false;
			}
			if (_mainWindow != null && _mainWindow.ModalRemove(this))
			{
				_modal = false;
				OnModalEnded();
				return true;
			}
			return false;
		}

		public virtual void RecomputeCode()
		{
		}

		/// <summary>
		/// Invisible or disabled atoms are skipped together with their whole subtrees. Both checks
		/// use the effective, inherited state.
		/// </summary>
		public void RecomputeEmbeddedCode()
		{
			if (!Visible || (!Enabled))
			{
				return;
			}
			RecomputeCode();
			if (HasChildren)
			{
				AtomOpen atom = (AtomOpen)this;
				for (int i = 0; i < atom.Children.Count; i++)
				{
					atom.Children[i].RecomputeEmbeddedCode();
				}
			}
		}

		/// <summary>
		/// bInEditableArea is only ever set to true, never cleared, so the caller must initialise
		/// it. Outside design mode the cursor is reset to the default.
		/// </summary>
		public virtual void ClientCursor(Point p, bool bInDesignMode, ref AtomCursor cursor, ref bool bInEditableArea)
		{
			if ((Capabilities & Capability.EditInPlace) != 0)
			{
				if (ClientRect.Contains(p))
				{
					bInEditableArea = true;
				}
			}
			if (!bInDesignMode)
			{
				cursor = AtomCursors.Default;
			}
		}

		public virtual bool EditInPlaceClientContains(int x, int y)
		{
			return ClientRect.Contains(x, y);
		}

		/// <summary>
		/// Reads the atom from an element whose name sits in an attribute and whose properties are
		/// child elements. Unknown child elements are ignored, and a missing element leaves the
		/// constructor default in place. It always returns true.
		/// </summary>
		public virtual bool Load(XPathNavigator node, bool bDisplay)
		{
			// Get name attribute.
			_name = node.GetAttribute(XmlNode_Name, string.Empty);

			// Dynamic content + scripting bug fix
			// If the atom on the original design page didn't have events when it was created 
			// (i.e. it was created through the xml editor), the _events object wouldn't get 
			// reinitialized in the copy constructor.  This would fail because, if it didn't 
			// have events in the programmatically created design page we would copy a 
			// previously created atom from an incidental page (which do have _events) and 
			// assign them to the dynamically created page.
			_events = null;

			// read datum nodes
			bool autoAssignedScanOrders = false;
			XPathNodeIterator nodes = node.SelectChildren(XPathNodeType.Element);
			while (nodes.MoveNext())
			{
				XPathNavigator child = nodes.Current;
				string childName = child.Name;

				if (string.Equals(childName, XmlNode_BoundingBox, StringComparison.OrdinalIgnoreCase))
				{
					// Missing or unreadable coordinates fall back to 10, and width and height to
					// 50.
					float X = TextConverter.Float(child.GetAttribute("X", string.Empty), 10);
					float Y = TextConverter.Float(child.GetAttribute("Y", string.Empty), 10);
					float width = TextConverter.Float(child.GetAttribute(XmlAttr_Width, string.Empty), 50);
					float height = TextConverter.Float(child.GetAttribute(XmlAttr_Height, string.Empty), 50);

					// Prevent from creating an Atom which has a zero height and width, because then the 
					// Atom can never get resized using the mouse.
					if (width < _minimumSize)
					{
						width = _minimumSize;
					}
					if (height < _minimumSize)
					{
						height = _minimumSize;
					}

					// Coordinates round half away from zero, so 2.5 becomes 3 and -2.5 becomes -3.
					// Width and height are already at least the minimum and simply add 0.5 before
					// truncating.
					_boundingBox = new Rectangle((int)(X + (X < 0 ? -0.5f : 0.5f)), (int)(Y + (Y < 0 ? -0.5f : 0.5f)), (int)(width + 0.5f), (int)(height + 0.5f));
				}
				else if (string.Equals(childName, "ThemeProp", StringComparison.OrdinalIgnoreCase))
				{
					// Requires a theme helper whenever the stored data contains a ThemeProp
					// element.
					_propHelper.Load(child);
				}
				else if (string.Equals(childName, XmlNode_Message, StringComparison.OrdinalIgnoreCase))
				{
					_message = child.GetAttribute(XmlAttr_Value, string.Empty);
				}
				else if (string.Equals(childName, XmlNode_AudioCue, StringComparison.OrdinalIgnoreCase))
				{
					 // Takes the first descendant text element, which matches the nested text
					 // element that Save writes. When there is none, the field is left as it was.
					 XPathNavigator descendantNode = child.SelectSingleNode( "descendant::text" );
					 if( descendantNode != null)
						 _audioCue = descendantNode.Value;
				}
				else if (string.Equals(childName, XmlNode_RowColAudioCue, StringComparison.OrdinalIgnoreCase))
				{
					 XPathNavigator descendantNode = child.SelectSingleNode( "descendant::text" );
					 if( descendantNode != null)
						 _rowColAudioCue = descendantNode.Value;
				}
				else if (string.Equals(childName, XmlNode_TextCue, StringComparison.OrdinalIgnoreCase))
				{
					TextCue = child.Value;
				}
				else if (string.Equals(childName, "events", StringComparison.OrdinalIgnoreCase))
				{
					_events = new ScriptEvents(this, child);
				}
				else if (string.Equals(childName, XmlNode_BkgImage, StringComparison.OrdinalIgnoreCase))
				{
					// Image loading needs the main window's MediaManager, so the atom must have a
					// main window here.
					_bkgImage = new AtomImage(child, this.MainWindow.MediaManager);
				}
                else if (string.Equals( childName, XmlNode_DesignerEvents, StringComparison.OrdinalIgnoreCase ))
                {
                    // Designer events are kept as raw XML and written back unchanged by Save.
                    _designerEvents = child.OuterXml;
                }
				else if (string.Equals(childName, XmlNode_LCLID, StringComparison.OrdinalIgnoreCase))
				{
					_lclId = child.GetAttribute(XmlAttr_Value, string.Empty);
				}
				else
				{
					string val = child.GetAttribute(XmlAttr_Value, string.Empty);
					if (string.Equals(childName, XmlNode_Visible, StringComparison.OrdinalIgnoreCase))
					{
						_visible = TextConverter.Bool(val, true);
					}
					else if (string.Equals(childName, XmlNode_Enabled, StringComparison.OrdinalIgnoreCase))
					{
						_enabled = TextConverter.Bool(val, true);
					}
					else if (string.Equals(childName, XmlNode_Scannable, StringComparison.OrdinalIgnoreCase))
					{
						_scannable = TextConverter.Bool(val, true);
					}
					else if (string.Equals(childName, XmlNode_Locked, StringComparison.OrdinalIgnoreCase))
					{
						_locked = TextConverter.Bool(val, false);
					}
					else if (string.Equals(childName, XmlNode_ScanOrder, StringComparison.OrdinalIgnoreCase))
					{
						// An unreadable scan order becomes 1, unlike the constructor's -1.
						_scanOrder = TextConverter.Int(val, 1);
					}
					else if (string.Equals(childName, XmlNode_GroupScanType, StringComparison.OrdinalIgnoreCase))
					{
						_groupScanType = (GroupScanType)TextConverter.Enum(typeof(GroupScanType), val, GroupScanType.Default);
					}
					else if (string.Equals(childName, XmlNode_MovableType, StringComparison.OrdinalIgnoreCase))
					{
						_movableType = (MovableObjectType)TextConverter.Enum(typeof(MovableObjectType), val, MovableObjectType.None);
					}
					else if (string.Equals(childName, XmlNode_IsTarget, StringComparison.OrdinalIgnoreCase))
					{
						_isTarget = TextConverter.Bool(val, false);
					}
					else if (string.Equals(childName, XmlNode_TargetScanType, StringComparison.OrdinalIgnoreCase))
					{
						_targetScanType = (AtomTargetScanType)TextConverter.Enum(typeof(AtomTargetScanType), val, AtomTargetScanType.Scan);
						// The presence of this element means the scan type was stored explicitly,
						// which turns off the grid default applied after the loop.
						autoAssignedScanOrders = true;
					}
					else if (string.Equals(childName, XmlNode_GridLoc, StringComparison.OrdinalIgnoreCase))
					{
						GridLocation = TextConverter.Point(val);
					}
					else if (string.Equals(childName, XmlNode_Offset, StringComparison.OrdinalIgnoreCase))
					{
						OffsetTo(TextConverter.Point(val), 0, 0);
					}
					else if (string.Equals(childName, XmlNode_Scroll, StringComparison.OrdinalIgnoreCase))
					{
						ScrollTo(TextConverter.Point(val), 0, 0);
					}
					else if (string.Equals(childName, XmlNode_Rotation, StringComparison.OrdinalIgnoreCase))
					{
						RotateTo(TextConverter.Float(val, 0), 0, 0);
					}
					else if (string.Equals(childName, XmlNode_Scale, StringComparison.OrdinalIgnoreCase))
					{
						ScaleTo(TextConverter.PointF(val, new PointF(1, 1)), 0, 0);
					}
					else if (string.Equals(childName, XmlNode_HorizontalAlignment, StringComparison.OrdinalIgnoreCase))
					{
						HorizontalAlignment = (HorizontalAlign)TextConverter.Enum(typeof(HorizontalAlign), val, HorizontalAlign.Left);
					}
					else if (string.Equals(childName, XmlNode_VerticalAlignment, StringComparison.OrdinalIgnoreCase))
					{
						VerticalAlignment = (VerticalAlign)TextConverter.Enum(typeof(VerticalAlign), val, VerticalAlign.Top);
					}
					else if (string.Equals(childName, XmlNode_Padding, StringComparison.OrdinalIgnoreCase))
					{
						_padding = TextConverter.Padding(val);
					}
					else if (string.Equals(childName, XmlNode_DataBinding, StringComparison.OrdinalIgnoreCase))
					{
						DataBinding = val;
					}
					else if (string.Equals(childName, XmlNode_ClientMargin, StringComparison.OrdinalIgnoreCase))
					{
						_clientMargin = TextConverter.Int(val, 0);
					}
					else if (string.Equals(childName, XmlNode_HostOverrideFlags, StringComparison.OrdinalIgnoreCase))
					{
						_hostOverrideFlags = (HostOverrideFlags)TextConverter.Enum(typeof(HostOverrideFlags), val, HostOverrideFlags.All);
					}
					else if (string.Equals(childName, XmlNode_Scrollable, StringComparison.OrdinalIgnoreCase))
					{
						_scrollable = TextConverter.Bool(val, false);
					}
					else if (string.Equals(childName, XmlNode_SwipeStyle, StringComparison.OrdinalIgnoreCase))
					{
						_swipeStyle = (AtomSwipeStyle)TextConverter.Enum(typeof(AtomSwipeStyle), val, AtomSwipeStyle.None);
					}
					else if (string.Equals(childName, XmlNode_ScrollVis, StringComparison.OrdinalIgnoreCase))
					{
						_scrollVisibility = (AtomScrollVisibility)TextConverter.Enum(typeof(AtomScrollVisibility), val, AtomScrollVisibility.Off);
					}
					// The local matrices are rebuilt after every value element, so offset, scroll,
					// rotation and scale read so far show up in the transform straight away.
					UpdateTransform();
				}
			}

			// The check is on this atom's own layout. An atom that lays out as a grid and has no
			// stored scan type gets ScanAndPosition.
			if (!autoAssignedScanOrders)
			{
				// Autoassign grid child atoms to have ScanAndPosition scan type (which works better with grids).
				AtomOpen parent = this as AtomOpen;
				if (parent != null && parent.LayoutType == AtomLayoutType.Grid)
					_targetScanType = AtomTargetScanType.ScanAndPosition;
			}

			// Dynamic content + scripting bug fix
			// We don't want to unecessarily copy around atoms that didn't have script events
			// into atoms that do, which would result in the dynamically created page possessing
			// the originally loaded atoms events.
			if (_events == null)
			{
				_events = new ScriptEvents(this);
			}

			return true;
		}

		/// <summary>
		/// Writes one atom element with version, name, optional parent name and full type name as
		/// attributes, followed by child elements. Load does not read back the parent attribute. An
		/// id is generated first if missing.
		/// </summary>
		public virtual void Save(XmlWriter writer)
		{
			if (!HasUniqueId())
			{
				GenerateUniqueId(false);
			}

			writer.WriteStartElement(Atom.XmlNode_Object);
			writer.WriteAttributeString(XmlAttr_Version, _currentVersion);
			writer.WriteAttributeString(XmlNode_Name, Name);
			if (Parent != null)
			{
				writer.WriteAttributeString(XmlNode_Parent, Parent.Name);
			}
			writer.WriteAttributeString(XmlAttr_Type, GetType().FullName);

			writer.WriteStartElement(XmlNode_BoundingBox);
			// Integers are written with the invariant culture, so files read the same under any
			// regional settings.
			writer.WriteAttributeString("X", Position.X.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Y", Position.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteAttributeString(XmlAttr_Width, Size.Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteAttributeString(XmlAttr_Height, Size.Height.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteEndElement();

			if (_propHelper != null)
			{
				_propHelper.Save(writer);
			}

			if (_bkgImage != null)
			{
				_bkgImage.Save(writer, XmlNode_BkgImage);
			}

			WriteXmlValue(writer, XmlNode_UniqueID, _uniqueId);
			WriteXmlValue(writer, XmlNode_Visible, _visible.ToString());
			WriteXmlValue(writer, XmlNode_Enabled, _enabled.ToString());
			WriteXmlValue(writer, XmlNode_Scannable, _scannable.ToString());
			WriteXmlValue(writer, XmlNode_Locked, _locked.ToString());
			WriteXmlValue(writer, XmlNode_ScanOrder, _scanOrder.ToString());
			WriteXmlValue(writer, XmlNode_GroupScanType, _groupScanType.ToString());
			WriteXmlValue(writer, XmlNode_MovableType, _movableType.ToString());
			WriteXmlValue(writer, XmlNode_IsTarget, _isTarget.ToString());
			WriteXmlValue(writer, XmlNode_TargetScanType, _targetScanType.ToString());
			WriteXmlValue(writer, XmlNode_GridLoc, TextConverter.ToString(GridLocation));
			WriteXmlValue(writer, XmlNode_HorizontalAlignment, HorizontalAlignment.ToString());
			WriteXmlValue(writer, XmlNode_VerticalAlignment, VerticalAlignment.ToString());
			WriteXmlValue(writer, XmlNode_Padding, TextConverter.ToString(_padding));
			WriteXmlValue(writer, XmlNode_DataBinding, DataBinding);
			WriteXmlValue(writer, XmlNode_ClientMargin, _clientMargin.ToString());
			WriteXmlValue(writer, XmlNode_HostOverrideFlags, _hostOverrideFlags.ToString());
			WriteXmlValue(writer, XmlNode_Scrollable, _scrollable.ToString());
			WriteXmlValue(writer, XmlNode_SwipeStyle, _swipeStyle.ToString());
			WriteXmlValue(writer, XmlNode_ScrollVis, _scrollVisibility.ToString());
			if (!String.IsNullOrEmpty(_lclId))
			{
				WriteXmlValue(writer, XmlNode_LCLID, _lclId);
			}

			if (_message != null)
			{
				WriteXmlValue(writer, XmlNode_Message, _message);
			}
			// A null cue writes nothing. An empty cue writes the element with no text child, and
			// Load then leaves the field untouched.
			if (_audioCue != null)
			{
				writer.WriteStartElement(XmlNode_AudioCue);
				writer.WriteAttributeString(XmlAttr_Version, _currentVersion);
				if (_audioCue.Length != 0)
				{
					writer.WriteElementString( XmlAttr_Text, _audioCue);
				}
				writer.WriteEndElement();
			}
			if (_rowColAudioCue != null)
			{
				writer.WriteStartElement(XmlNode_RowColAudioCue);
				writer.WriteAttributeString(XmlAttr_Version, _currentVersion);
				if (_rowColAudioCue.Length != 0)
				{
					writer.WriteElementString(XmlAttr_Text, _rowColAudioCue);
				}
				writer.WriteEndElement();
			}
			writer.WriteElementString(XmlNode_TextCue, TextCue);
			// Relies on _events being non-null, which the constructor, Load and the Events setter
			// keep true.
			_events.Save(writer);
			if (_designerEvents != null)
			{
				writer.WriteRaw(_designerEvents);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Expects the atom element itself as the document root, not the dynamic wrapper.
		/// XmlResolver is set to null so external resources referenced by the document are not
		/// resolved.
		/// </summary>
		public bool Load(Stream stream)
		{
			if (stream == null)
			{
				return false;
			}
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(stream);
			XPathNavigator nav = doc.CreateNavigator();
			nav.MoveToFirstChild();
			return Load(nav, false);
		}

		/// <summary>
		/// Writes the bare atom element without the wrapper. By default XmlWriter.Close leaves the
		/// stream open, so the caller still owns it.
		/// </summary>
		public bool Save(Stream stream)
		{
			if (stream == null)
			{
				return false;
			}
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.NewLineHandling = NewLineHandling.None;
			XmlWriter writer = XmlWriter.Create(stream, settings);
			Save(writer);
			writer.Close();
			return true;
		}

		/// <summary>
		/// Reads a compressed file when XmlHelper provides a compressed stream, otherwise plain
		/// XML. The root must be a wrapper whose key attribute equals XmlNode_ObjectProp, ignoring
		/// case, and the child it names is loaded into this existing atom. A parse failure returns
		/// false.
		/// </summary>
		public bool Load(string fileName)
		{
			FileStream zipStream = XmlHelper.GetCompressedFileStream(fileName);
			GZipStream gzStream = null;
			XPathDocument doc = null;
			try
			{
				if (zipStream != null)
				{
					gzStream = new GZipStream(zipStream, CompressionMode.Decompress);
					doc = new XPathDocument(gzStream);
				}
				else
				{
					doc = new XPathDocument(fileName);
				}
			}
			catch
			{
				return false;
			}
			bool bSuccess = false;
			if (doc != null)
			{
				XPathNavigator nav = doc.CreateNavigator();
				nav.MoveToChild(XPathNodeType.Element);
				string keyDynamic = nav.GetAttribute(keyDynamicKey, string.Empty);
				if (keyDynamic.Length > 0 && string.Equals(keyDynamic, XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
				{
					XPathNavigator navChild = nav.SelectSingleNode(keyDynamic);
					if (navChild != null)
					{
						bSuccess = Load(navChild, false);
					}
				}
			}
			if (zipStream != null)
			{
				gzStream.Close();
				zipStream.Close();
			}
			return bSuccess;
		}

		public bool Save(string fileName)
		{
			return Save(fileName, true);
		}

		/// <summary>
		/// Writes the wrapper form. The uncompressed path deletes any existing file first. The XML
		/// writer is closed before the gzip and file streams, so all the XML reaches the compressor
		/// before it finishes.
		/// </summary>
		public bool Save(string fileName, bool compress)
		{
			FileStream zipStream = null;
			GZipStream gzStream = null;
			XmlWriter writer;
			if (compress)
			{
				zipStream = new FileStream(fileName, FileMode.Create);
				gzStream = new GZipStream(zipStream, CompressionMode.Compress);
				writer = XmlHelper.CreateWriter(gzStream);
			}
			else
			{
				if (File.Exists(fileName))
				{
					File.Delete(fileName);
				}
				writer = XmlHelper.CreateWriter(fileName);
			}
			if (writer == null)
			{
				return false;
			}
			bool bIsSaveSuccess = SaveDynamic(writer);
			writer.Close();
			if (!bIsSaveSuccess)
			{
				return false;
			}
			if (compress)
			{
				gzStream.Close();
				zipStream.Close();
			}
			return bIsSaveSuccess;
		}

		public bool SaveDynamic(Stream stream)
		{
			if (stream == null)
			{
				return false;
			}
			XmlWriter writer = XmlHelper.CreateWriter(stream);
			bool bIsSaveSuccess = SaveDynamic(writer);
			writer.Close();
			return bIsSaveSuccess;
		}

		/// <summary>
		/// The class attribute records the runtime type name and the key attribute records the
		/// child element name, which is what LoadDynamic uses to recreate the atom. The result is
		/// always true once a writer is supplied.
		/// </summary>
		public bool SaveDynamic(XmlWriter writer)
		{
			if (writer == null)
			{
				return false;
			}

			Type type = GetType();
			writer.WriteStartElement(keyDynamicWrapper);
			writer.WriteAttributeString(keyDynamicClass, type.ToString());
			writer.WriteAttributeString(keyDynamicKey, XmlNode_ObjectProp);

			bool bSuccess = true;

			Save(writer);

			writer.WriteEndElement();
			return bSuccess;
		}

		//Returns a reference to the atom that was loaded, or null if the load was 
		//unsuccessful.  This function is used to load all atoms dynamically.  To call 
		//it, you simply need to pass two parameters: a MainWindow handle and 
		//the filename of the atom you want to load.
		public static Atom LoadDynamic(MainWindow mainWindow, string fileName)
		{
			FileStream xmlZipFile = XmlHelper.GetCompressedFileStream(fileName);
			GZipStream xmlGZipStream = null;
			XPathDocument xpathDoc = null;

			try
			{
				if (xmlZipFile != null)
				{
					xmlGZipStream = new GZipStream(xmlZipFile, CompressionMode.Decompress);
					xpathDoc = new XPathDocument(xmlGZipStream);
				}
				else
				{
					xpathDoc = new XPathDocument(fileName);
				}
			}
			catch
			{
				return null;
			}

			if (xpathDoc == null)
			{
				return null;
			}

			Atom ret = LoadDynamic(mainWindow, xpathDoc);

			if (xmlZipFile != null)
			{
				xmlGZipStream.Close();
				xmlZipFile.Close();
			}

			return ret;
		}

		//Returns a reference to the atom that was loaded, or null if the load was 
		//unsuccessful. This function is used to load all atoms dynamically given a Stream.
		public static Atom LoadDynamic(MainWindow mainWindow, Stream stream)
		{
			if (mainWindow == null || stream == null)
			{
				return null;
			}

			XPathNavigator child;
			try
			{
				XmlDocument xmldoc = new XmlDocument();
				xmldoc.XmlResolver = null;
				xmldoc.Load(stream);
				XPathNavigator nav = xmldoc.CreateNavigator();
				child = nav.SelectSingleNode(keyDynamicWrapper);
				if (child == null)
				{
					child = nav;
				}
			}
			catch
			{
				return null;
			}

			return LoadDynamic(mainWindow, child);
		}

		//Returns a reference to the atom that was loaded, or null if the load was 
		//unsuccessful. This function is used to load all atoms dynamically given an XPathDocument.
		public static Atom LoadDynamic(MainWindow mainWindow, XPathDocument doc)
		{
			if (doc == null)
			{
				return null;
			}

			XPathNavigator root = doc.CreateNavigator();
			XPathNavigator child = root.SelectSingleNode(keyDynamicWrapper);
			if (child == null)
			{
				child = root;
			}
			return LoadDynamic(mainWindow, child);
		}

		//Returns an Atom, which, most likely, you can then cast to 
		//the appropriate object type and work with directly.
		//<returns>reference to the atom that was loaded, or null if the load was unsuccessful.</returns>
		public static Atom LoadDynamic(MainWindow mainWindow, XPathNavigator node)
		{
			if (mainWindow == null || node == null)
				return null;

			string className = node.GetAttribute(keyDynamicClass, string.Empty);
			string keyType = node.GetAttribute(keyDynamicKey, string.Empty);
			XPathNavigator child = null;

			if (String.IsNullOrEmpty(keyType))
			{
				// Without a key the data is treated as a Page. The node passed in is moved to its
				// first child, so the caller's navigator changes position.
				className = "PelteMex.Atom.Page";

				// Errors loading xml from XBUI etc.  Most XML translates fine into a Page.
				node.MoveToFirstChild();
				child = node;
			}
			else
			{
				// HACK TO MAKE POPUPS LOAD CORRECTLY.
				if (String.Equals(keyType, "popup", StringComparison.OrdinalIgnoreCase))
				{
					className = "PelteMex.Atom.Page";
				}

				// Invalid load?
				if (className.Length == 0 || keyType.Length == 0)
				{
					return null;
				}

				child = node.SelectSingleNode(keyType);
			}

			// Invalid load?
			if( child == null )
			{
				return null;
			}

			// Create the object
			Atom atom = null;
			// Type.GetType resolves a bare full name only in the calling assembly and the core
			// library, so atom types elsewhere need an assembly-qualified name.
			Type objType = Type.GetType(className);
			if (objType != null && typeof(Atom).IsAssignableFrom(objType))
			{
				ConstructorInfo constructorInfo = objType.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(MainWindow) }, null);
				if (constructorInfo != null)
				{
					atom = (Atom)constructorInfo.Invoke(new Object[] { mainWindow });

					bool success = atom.Load(child, false);
					if (!success)
					{
						return null;
					}
				}
			}

			return atom;
		}

		// Collect things on the page that this needs to reference.
		public virtual void DiscoverExportDependencies(IExportDiscovery exportDiscovery)
		{
			_events.DiscoverExportDependencies(this, exportDiscovery);
		}

		// Collect atoms representing design mode rectangles.
		public virtual void RecurAddingDesignModeAtoms(ref List<Atom> atoms)
		{
			atoms.Add(this);
			if (HasChildren)
			{
				ReadOnlyCollection<Atom> children = ((AtomOpen)this).Children;
				for (int i = 0; i < children.Count; i++)
				{
					// Ignore hidden cells.
					if (children[i].InHiddenCell)
					{
						continue;
					}
					children[i].RecurAddingDesignModeAtoms(ref atoms);
				}
			}
		}

		public override string ToString()
		{
			return GetType().Name + " (" + Name + ")";
		}

		//
		// IScriptEventOwner methods
		//
		public void HandleEvent(ScriptEventType eventType)
		{
			DoHandleEvent(eventType,
						  new EventObjectSetting[] 	{ new EventObjectSetting(EventObjectType.ThisObject, this) },
						  false);
		}

		public void HandleEvent( ScriptEventType eventType, EventObjectSetting[] settings )
		{
			DoHandleEvent(eventType, settings, false );
		}

		public void HandleEvent( ScriptEventType eventType, EventObjectSetting[] settings, bool run_now )
		{
			DoHandleEvent(eventType, settings, run_now);
		}

		/// <summary>
		/// Used for recursion into children. Each child gets a new setting naming the child itself
		/// as ThisObject, not the caller's settings.
		/// </summary>
		protected virtual void HandleEvent( ScriptEventType eventType, List<EventQueueItem> eventQueue, bool run_now )
		{
			HandleEvent( eventType, new EventObjectSetting[] 	{ new EventObjectSetting( EventObjectType.ThisObject, this ) }, eventQueue, run_now );
		}

		public bool HandleEvent( string messageName )
		{
			return DoHandleEvent(messageName, /* shouldRecurse = */ true);
		}

		public bool HandleEvent( string messageName, bool shouldRecurse )
		{
			return DoHandleEvent( messageName, shouldRecurse );
		}

		// The real function to call to initiate event handling.
		// Only called by the above IScriptEventOwner visible methods.

		private void DoHandleEvent( ScriptEventType eventType, EventObjectSetting[] settings, bool run_now )
		{
			List<EventQueueItem> eventQueue = new List<EventQueueItem>();
			HandleEvent( eventType, settings, eventQueue, run_now );
			if( eventQueue.Count > 0 )
			{
				_mainWindow.ExecuteEvent( eventQueue );
			}
		}

		// The real function to call to initiate event handling.
		// Only called by the above IScriptEventOwner visible methods.
		private bool DoHandleEvent(string messageName, bool shouldRecurse)
		{
			List<EventQueueItem> eventQueue = new List<EventQueueItem>();
			HandleEvent(messageName, shouldRecurse, eventQueue);
			if (eventQueue.Count > 0)
			{
				_mainWindow.ExecuteEvent(eventQueue);
				return true;
			}
			return false;
		}

		// Protected methods
		// These protected methods set about the business of going finding and queueing events, or
		// executing them in run_now mode.
		private void HandleEvent( string messageName, bool shouldRecurse, List<EventQueueItem> eventQueue )
		{
			// First, recurse if requested.
			if( shouldRecurse && HasChildren )
			{
				ReadOnlyCollection<Atom> children = ((AtomOpen)this).Children;
				for( int i = 0; i < children.Count; i++ )
				{
					children[i].HandleEvent( messageName, shouldRecurse, eventQueue );
				}
			}

			// Check for our own event
			ScriptEvent eventPtr = _events.GetEvent( messageName );
			if( eventPtr != null && !String.IsNullOrEmpty( eventPtr.Script ) )
			{
				EventObjectSetting[] settings = { new EventObjectSetting( EventObjectType.ThisObject, this ) };

				// Handle the eventPointer based on the custom event's InterruptType
				if( eventPtr.GetExecInterruptType() == AseInterruptType.Queue )
				{
					eventQueue.Add( new EventQueueItem( eventPtr, settings ) );
				}
				else
				{
					// Execute the event right away
					_mainWindow.ExecuteEvent( new List<EventQueueItem> { new EventQueueItem( eventPtr, settings ) } );
				}
			}
		}

		/// <summary>
		/// Only PageOpen and PageClose reach children, again children before parent. run_now
		/// evaluates the event directly and bypasses both the queue and the interrupt type.
		/// </summary>
		private void HandleEvent( ScriptEventType eventType, EventObjectSetting[] settings, List<EventQueueItem> eventQueue, bool run_now )
		{
			// First, recurse if necessary.
			// This recursion works on page open and page close.
			if( ( eventType == ScriptEventType.PageOpen || eventType == ScriptEventType.PageClose ) && HasChildren )
			{
				ReadOnlyCollection<Atom> children = ( (AtomOpen)this ).Children;
				for( int i = 0; i < children.Count; i++ )
				{
					children[i].HandleEvent( eventType, eventQueue, run_now );
				}
			}

			// Go after our own event
			if( ( SupportedEventTypes & eventType ) != 0 )
			{
				ScriptEvent eventPtr = _events.GetValidEvent( eventType );
				if( eventPtr != null )
				{
					// Handle the eventPointer based on the custom event's InterruptType
					if( run_now )
					{
						// Execute the event right away
						_mainWindow.EvaluateEvent( eventPtr, settings );
					}
					else if( eventPtr.GetExecInterruptType() == AseInterruptType.Queue )
					{
						eventQueue.Add( new EventQueueItem( eventPtr, settings ) );
					}
					else
					{
						_mainWindow.ExecuteEvent( new List<EventQueueItem> { new EventQueueItem( eventPtr, settings ) } );
					}
				}
			}
		}

		// Executes scripts for atoms that may, or may not, contain a script for the given message.
		// Called by Page.HandleActionHighlight() directly only.
		public bool SubstituteActionText(String toMatch, String replacement)
		{
			bool changesMade = false;
			foreach( ScriptEvent ev in _events )
			{
				if (ev.Type == ScriptEventType.Localize)
					continue;
				String script = ev.Script;
				if (script.Contains(toMatch))
				{
					changesMade = true;
					ev.Script = script.Replace(toMatch, replacement);
				}
			}
			if (HasChildren)
			{
				ReadOnlyCollection<Atom> children = ((AtomOpen)this).Children;
				if (children != null)
				{
					foreach (Atom atom in children)
					{
						if (atom.SubstituteActionText(toMatch, replacement))
						{
							changesMade = true;
						}
					}
				}
			}
			return changesMade;
		}

		public virtual bool ShouldHighlight()
		{
			return true;
		}

		/// <summary>
		/// An item's own cue overrides the atom's cue. The cue is spoken only when highlighting
		/// starts, the setting is on and it is not suppressed. The Highlighted event fires both
		/// when highlighting starts and when it ends, with IsHighlight telling which.
		/// </summary>
		public virtual void OnHighlight(bool highlight, bool isMouse, IScreenModelItem item, bool suppressAudioCue = false)
		{
			String audioCue = AudioCue;
			if (item != null && !String.IsNullOrEmpty(item.AudioCue))
			{
				audioCue = item.AudioCue;
			}

			if (AppMngr.SettingsCache.SpeakAudioCue && highlight && !suppressAudioCue && !String.IsNullOrEmpty(audioCue))
			{
				this.MainWindow.SoundManager.SpeakAudioCue(audioCue);
			}

			HandleEvent( ScriptEventType.Highlighted, new EventObjectSetting[] {
						new EventObjectSetting( EventObjectType.ThisObject, this ),
						new EventObjectSetting( EventObjectType.IsMouse,	isMouse ),
						new EventObjectSetting( EventObjectType.IsHighlight,highlight )
			} );
		}

		/// <summary>
		/// Justifies the bounding box within the parent's client rectangle, or within the main
		/// window's bounds for a parent-less atom. BoundingBox is assigned only when the result
		/// differs, which avoids a needless transform and padding update.
		/// </summary>
		public void SetPosition(Point offset, PelteMex.Core.HorizontalJust hJust, PelteMex.Core.VerticalJust vJust)
		{
			// Compute the client rectangle we need to clip to.
			Rectangle rectClip;
			if (Parent == null)
			{
                System.Diagnostics.Debug.Assert(false, "What is the BoundingBox of a MainWindow?", "We're shooting for '(MainWindowHost as Page).BoundingBox', but we're troublesome in Dev. Hardcoded to MainWindow.TheMainWindow for now, which at least doesn't cause problems other than being odd.");
				rectClip = this.MainWindow.BoundingBox;
			}
			else
			{
				rectClip = Parent.ClientRect;
			}

			Rectangle rectNew = BoundingBox;
			PelteMex.Core.Common.JustifyRect(offset, hJust, vJust, rectClip, ref rectNew);
			if (rectNew == BoundingBox)
			{
				return;
			}
			BoundingBox = rectNew;
		}

		/// <summary>
		/// A missing key and a stored null both return null. Keys ignore case, as set up by the
		/// dictionary's comparer.
		/// </summary>
		public object GetCustomProperty(string name)
		{
			object value = null;
			if (_customProperties.TryGetValue(name, out value))
			{
				return value;
			}
			return null;
		}

		public void SetCustomProperty(string name, object value)
		{
			_customProperties[name] = value;
		}

		/// <summary>
		/// Uses the effective enabled state, so children of a disabled container are drawn with
		/// disabled colours.
		/// </summary>
		public virtual Color GetAdjustedColor(Color inputColor)
		{
			if (Enabled)
			{
				return inputColor;
			}
			return IThemeHelper.StateColor(inputColor, ControlState.Disabled);
		}

		/// <summary>
		/// Passes two elements of the screen matrix to the static helper below.
		/// </summary>
		public void GetOptimalImageScale(out Int32 scaleX, out Int32 scaleY, Boolean roundUp)
		{
			GetOptimalImageScale(_screenMatrix.Elements[0], _screenMatrix.Elements[3], out scaleX, out scaleY, roundUp);
		}

		/// <summary>
		/// Round up for better quality single instance images.  Round down for better quality ImageGrid album art.
		/// </summary>
		public static void GetOptimalImageScale(float scaleX, float scaleY, out Int32 newScaleX, out Int32 newScaleY, Boolean roundUp)
		{
			decimal decScaleX;
			decimal decScaleY;
			if (roundUp)
			{
				decScaleX = Math.Ceiling(Convert.ToDecimal(scaleX));
				decScaleY = Math.Ceiling(Convert.ToDecimal(scaleY));
			}
			else
			{
				decScaleX = Math.Floor(Convert.ToDecimal(scaleX));
				decScaleY = Math.Floor(Convert.ToDecimal(scaleY));

				if (decScaleX < 1.0M)
				{
					decScaleX = 1.0M;
				}
				if (decScaleY < 1.0M)
				{
					decScaleY = 1.0M;
				}
			}

			newScaleX = Convert.ToInt32(decScaleX);
			newScaleY = Convert.ToInt32(decScaleY);
		}

		/// <summary>
		/// Looks for a Selected script on this atom and, when recursive, anywhere in its subtree,
		/// returning on the first one found.
		/// </summary>
		public bool HasInteractiveActionScript(bool recursive)
		{
			// Although code here only cares about User Select, this code is a primary example of how an Event Type name is bound
			// to Scripting.  For introducing new events of this sort (e.g. as recently happened for Guidance), find out the kind of things that they do here.
			if (Events != null && Events.HasScript(ScriptEventType.Selected)) // This is where specific event types are found.
			{
				return true;
			}
			if (recursive && this is AtomOpen)
			{
				foreach (Atom atom in (this as AtomOpen).Children)
				{
					if (atom.HasInteractiveActionScript(true))
					{
						return true;
					}
				}
			}
			return false;
		}

		//
		// IPropertyPaneEditable methods
		//
		public virtual IEnumerable<AtomPropertyDef> GetPropertyEnumerator()
		{
			return null;
		}

		/// <summary>
		/// The query enumerates GetPropertyEnumerator, so a subclass that shows property-pane
		/// properties must return a non-null sequence.
		/// </summary>
		IEnumerable<PropertyPaneProperty> IPropertyPaneEditable.GetPropertyEnumerator()
		{
			return from prop in GetPropertyEnumerator() select new PropertyPaneProperty(prop.PropertyName, (int)prop.Type);
		}

		/// <summary>
		/// Standard dispose pattern: managed cleanup runs in Dispose(true), and the finalizer is
		/// suppressed afterwards.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Clone gives the new atom a fresh unique id and a scan order of -1. Copy and NewCopy keep
		/// the source's id, selection state and scan order. Copy fills this existing atom, while
		/// NewCopy and Clone create a new one.
		/// </summary>
		public virtual Object Clone()
		{
			return NewCopyOrClone(false, true);
		}

		public Object Clone(bool fullCopy)
		{
			return NewCopyOrClone(false, fullCopy);
		}

		public virtual void Copy(Atom sourceAtom)
		{
			CopyOrClone(sourceAtom, true, true);
		}

		public void Copy(Atom sourceAtom, bool fullCopy)
		{
			CopyOrClone(sourceAtom, true, fullCopy);
		}

		public Atom NewCopy()
		{
			return NewCopyOrClone(true, true);
		}

		public Atom NewCopy(bool fullCopy)
		{
			return NewCopyOrClone(true, fullCopy);
		}

		/// <summary>
		/// Creates an instance of the same runtime type on the same main window through its
		/// MainWindow constructor, then copies into it. It returns null when no such constructor
		/// exists. The new atom has no parent.
		/// </summary>
		public Atom NewCopyOrClone(bool isCopy, bool fullCopy)
		{
			Atom atom = null;

			Type type = GetType();
			ConstructorInfo ci = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(MainWindow) }, null);
			if (ci != null)
			{
				atom = (Atom)ci.Invoke(new Object[] { _mainWindow });
				if (atom != null)
				{
					atom.CopyOrClone(this, isCopy, fullCopy);
				}
			}

			return atom;
		}

		// *************** INPUT HANDLER ***********************

		public virtual void OnAddToScreenModel(List<IScreenModelItem> modelList, ScreenModelFlags flags, bool isRootAtom)
		{
			ScreenModelItemFlags eScreenModel = ScreenModelItemFlags.IsSelectable;

			// If we're not the rootAtom (only things in his branch are on the ModelList), we're a target.
			if ( (flags & ScreenModelFlags.DragTarget) != 0 )
			{
				eScreenModel = ScreenModelItemFlags.IsTarget;
			}

			modelList.Add( new ScreenModelItem( this, eScreenModel ) );
		}

		/// <summary>
		/// Mouse enter and leave map onto highlight on and off, marked as mouse-driven.
		/// </summary>
		public virtual void OnMouseEnter(PelteMex.AtlasCore.Base.Input.MouseEventArgs e)
		{
			OnHighlight(true, true, null);
		}

		public virtual void OnMouseLeave()
		{
			OnHighlight(false, true, null);
		}

		public virtual void OnMouseDown(PelteMex.AtlasCore.Base.Input.MouseEventArgs e)
		{
		}

		public virtual void OnMouseMove(PelteMex.AtlasCore.Base.Input.MouseEventArgs e)
		{
		}

		public virtual void OnMouseUp(PelteMex.AtlasCore.Base.Input.MouseEventArgs e)
		{
		}

		public virtual void OnMouseDoubleClick(PelteMex.AtlasCore.Base.Input.MouseEventArgs e)
		{
		}

		public virtual void OnMouseWheel(PelteMex.AtlasCore.Base.Input.MouseEventArgs e)
		{
		}

		/// <summary>
		/// Only Down and Up selections are turned into mouse events. Other selection types are
		/// ignored here.
		/// </summary>
		public virtual void OnSelect(OnSelectType type, Atom selected, int id, PelteMex.AtlasCore.Base.Input.MouseEventArgs e)
		{
			if (type == OnSelectType.Down)
				OnMouseDown(e);
			else if (type == OnSelectType.Up)
				OnMouseUp(e);
		}

		public virtual void OnKeyDown(PelteMex.AtlasCore.Base.Input.KeyEventArgs e)
		{
		}

		public virtual void OnKeyUp(PelteMex.AtlasCore.Base.Input.KeyEventArgs e)
		{
		}

		public virtual void OnKeyPress(PelteMex.AtlasCore.Base.Input.KeyPressEventArgs e)
		{
		}

		/// <summary>
		/// Refuses drops by default. Containers that accept dropped items override this.
		/// </summary>
		public virtual void OnDragEnter(PelteMex.AtlasCore.Base.Input.DragEventArgs e)
		{
			e.Effect = PelteMex.AtlasCore.Base.Input.DragDropEffects.None;
		}

		public virtual void OnDragOver(PelteMex.AtlasCore.Base.Input.DragEventArgs e)
		{
		}

		public virtual void OnDragDrop(PelteMex.AtlasCore.Base.Input.DragEventArgs e)
		{
		}

		public virtual void OnDragLeave(EventArgs e)
		{
		}

		public virtual void OnSysButtonDown(SysButton eBtn)
		{
		}

		public virtual void OnSysButtonUp(SysButton eBtn)
		{
		}

		/// <summary>
		/// Focus is accepted only by atoms with the Focusable capability.
		/// </summary>
		public virtual bool OnFocus(bool bFocus)
		{
			if ((Capabilities & Capability.Focusable) != 0)
			{
				return true;
			}
			return false;
		}

		public virtual void OnActivate(bool bActivate)
		{
		}

		// ******** ANIMATION *********

		public override AnimStatus Update(int curTic)
		{
			Rectangle rcScreenOld = ClientRect;
			AnimStatus status = base.Update(curTic) | 
								_animOffset.Update() |
								_animScroll.Update() |
								_animSize.Update();
			if ((status & (AnimStatus.OffsetChanged | AnimStatus.SizeChanged)) == (AnimStatus.OffsetChanged | AnimStatus.SizeChanged))
			{
				TransformChanged( AtomTransformType.Position | AtomTransformType.Size );

				Point[] pts = RectToPoints(rcScreenOld);
				_screenMatrix.TransformPoints( pts );
				Rectangle rcInvalid = Rectangle.Union(PointsToRect(pts), ScreenRect);

				rcInvalid.Inflate(2, 2);
				rcInvalid.Offset(-1, -1);
				this.MainWindow.Invalidate(rcInvalid);
			}
			return status;
		}

		/// <summary>
		/// Each animation starter ORs the animation's status into the inherited _status, so the
		/// base Animator sees that work is pending.
		/// </summary>
		public void OffsetBy(PointF delta, float seconds, AnimFlag flags)
		{
			_animOffset.MoveBy(delta, seconds, flags);
			_status |= _animOffset.Status;
		}

		public void OffsetBy(float x, float y, float seconds, AnimFlag flags)
		{
			_animOffset.MoveBy(x, y, seconds, flags);
			_status |= _animOffset.Status;
		}

		public void OffsetTo(PointF loc, float seconds, AnimFlag flags)
		{
			_animOffset.MoveTo(loc, seconds, flags);
			_status |= _animOffset.Status;
		}

		public void OffsetTo(float x, float y, float seconds, AnimFlag flags)
		{
			_animOffset.MoveTo(x, y, seconds, flags);
			_status |= _animOffset.Status;
		}

		public void SizeBy(SizeF delta, float seconds, AnimFlag flags)
		{
			_animSize.MoveBy(new PointF(delta.Width, delta.Height), seconds, flags);
			_status |= _animSize.Status;
		}

		public void SizeBy(float width, float height, float seconds, AnimFlag flags)
		{
			_animSize.MoveBy(width, height, seconds, flags);
			_status |= _animSize.Status;
		}

		public void SizeTo(SizeF sz, float seconds, AnimFlag flags)
		{
			_animSize.MoveTo(new PointF(sz.Width, sz.Height), seconds, flags);
			_status |= _animSize.Status;
		}

		public void SizeTo(float width, float height, float seconds, AnimFlag flags)
		{
			_animSize.MoveTo(width, height, seconds, flags);
			_status |= _animSize.Status;
		}

		public void ScrollBy(PointF delta, float seconds, AnimFlag flags)
		{
			_animScroll.MoveBy(delta, seconds, flags);
			_status |= _animScroll.Status;
		}

		public void ScrollBy(float x, float y, float seconds, AnimFlag flags)
		{
			_animScroll.MoveBy(x, y, seconds, flags);
			_status |= _animScroll.Status;
		}

		public void ScrollTo(PointF loc, float seconds, AnimFlag flags)
		{
			_animScroll.MoveTo(loc, seconds, flags);
			_status |= _animScroll.Status;
		}

		public void ScrollTo(float x, float y, float seconds, AnimFlag flags)
		{
			_animScroll.MoveTo(x, y, seconds, flags);
			_status |= _animScroll.Status;
		}

		#endregion Public Methods

		//
		// Protected methods
		//

		protected void TransformChanged(AtomTransformType type)
		{
			UpdateTransform();
			OnTransformChanged(type);
			if (_parent != null)
			{
				_parent.OnChildTransformChanged(this, type);
			}
		}

		public virtual void OnChildTransformChanged(Atom child, AtomTransformType type)
		{
		}

		/// <summary>
		/// The screen matrix applies the local transform first, then the parent's client-origin
		/// offset, then the parent's screen matrix. An atom without a parent gets just its local
		/// matrix.
		/// </summary>
		public virtual void OnTransformChanged(AtomTransformType type)
		{
			_screenMatrix.Reset();

			if (_parent != null)
			{
				//1. Transform from child space to screen
				_screenMatrix.Multiply(_parent.ScreenMatrix, AtomMatrixOrder.Prepend);

				//2. Transform from client child within parent
				Rectangle rcClient = _parent.ClientRect;
				_screenMatrix.Translate(rcClient.X, rcClient.Y, AtomMatrixOrder.Prepend);
			}

			//3. Transformation local
			_screenMatrix.Multiply(_localMatrix, AtomMatrixOrder.Prepend);
		}

		public virtual void OnModeChanged(ApplicationMode oldMode, ApplicationMode newMode)
		{
		}

		public virtual void OnInputMethodChanged(InputMethodType oldType, InputMethodType newType)
		{
		}

		protected virtual void OnUpdateLayout()
		{
		}

		protected virtual void OnModalEnded()
		{
			if (ModalEnded != null)
			{
				ModalEnded(this);
			}
		}

		/// <summary>
		/// Passes the parent's new state down to children whose own flag is enabled. Children that
		/// disabled themselves stay disabled either way, so they are skipped.
		/// </summary>
		protected virtual void OnEnabled(bool enabled)
		{
			if (HasChildren)
			{
				ReadOnlyCollection<Atom> children = ((AtomOpen)this).Children;
				if (children == null || children.Count == 0)
				{
					return;
				}
				foreach (Atom child in children)
				{
					if (child._enabled)
					{
						child.OnEnabled(enabled);
					}
				}
			}
		}

		protected virtual bool ShouldHitTestChild(Atom atom)
		{
			return true;
		}

		/// <summary>
		/// Always copies the name, geometry, theme properties and a clone of the background image.
		/// The rest is copied only for a full copy, with animations, matrices and events cloned and
		/// the custom property dictionary copied shallowly. Both atoms need theme helpers.
		/// </summary>
		protected virtual void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
		{
			if (sourceAtom.Name != null)
			{
				Name = String.Copy(sourceAtom.Name);
			}

			_boundingBox = sourceAtom._boundingBox;

			_propHelper.Copy(sourceAtom._propHelper);

			_bkgImage = sourceAtom._bkgImage == null ? null : (AtomImage)sourceAtom._bkgImage.Clone();

			if (fullCopy)
			{
				_capabilities = sourceAtom._capabilities;
				_enabled = sourceAtom._enabled;
				_scannable = sourceAtom._scannable;
				_visible = sourceAtom._visible;
				_locked = sourceAtom._locked;
				_groupScanType = sourceAtom._groupScanType;
				_movableType = sourceAtom._movableType;
				_isTarget = sourceAtom._isTarget;
				_message = sourceAtom._message;
				_audioCue = sourceAtom._audioCue;
				_rowColAudioCue = sourceAtom._rowColAudioCue;
				GridLocation = sourceAtom.GridLocation;
				_localMatrix = sourceAtom._localMatrix.Clone();
				_localClientMatrix = sourceAtom._localMatrix.Clone();
				_screenMatrix = sourceAtom._screenMatrix.Clone();
				_animScroll = sourceAtom._animScroll.Clone();
				_animOffset = sourceAtom._animOffset.Clone();
				_animSize = sourceAtom._animSize.Clone();
				_animPos = sourceAtom._animPos.Clone();
				_animRot = sourceAtom._animRot.Clone();
				_animScale = sourceAtom._animScale.Clone();
				_targetScanType = sourceAtom._targetScanType;
				_clientMargin = sourceAtom._clientMargin;
				HorizontalAlignment = sourceAtom.HorizontalAlignment;
				VerticalAlignment = sourceAtom.VerticalAlignment;
				_padding = sourceAtom._padding;
				DataBinding = sourceAtom.DataBinding;
				_hostOverrideFlags = sourceAtom._hostOverrideFlags;
				_scrollable = sourceAtom._scrollable;
				_swipeStyle = sourceAtom._swipeStyle;
				_scrollVisibility = sourceAtom._scrollVisibility;
				// Events are cloned with this atom as their owner, so scripts fire for the copy
				// and not for the source.
				_events = (ScriptEvents)sourceAtom._events.Clone(this);
				if (sourceAtom._designerEvents != null)
				{
					_designerEvents = String.Copy(sourceAtom._designerEvents);
				}
				_customProperties = new Dictionary<string, object>(sourceAtom._customProperties);
				if (isCopy)
				{
					_uniqueId = sourceAtom._uniqueId;
					Selected = sourceAtom.Selected;
					_scanOrder = sourceAtom._scanOrder;
				}
				else
				{
					_uniqueId = Guid.NewGuid().ToString();
					_scanOrder = -1;
				}
			}
		}

		//
		// Protected and Private methods
		//

		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// Get rid of cursor capture and window focus.
					if (Focus)
					{
						Focus = false;
					}

					if (MouseCapture)
					{
						MouseCapture = false;
					}

					IDisposable renderer = AtomRenderer as IDisposable;
					if (renderer != null)
					{
						renderer.Dispose();
					}

					if (_bkgImage != null)
					{
						_bkgImage.Dispose();
						_bkgImage = null;
					}
				}

				_disposed = true;
			}
		}

		/// <summary>
		/// Returns true when the layout was deferred. For example, while LayoutEnabled is false,
		/// calling this twice sets the pending flag, and re-enabling runs OnUpdateLayout once.
		/// </summary>
		protected bool PendLayout()
		{
			if (_layoutEnabled)
			{
				OnUpdateLayout();
				return false;
			}
			_layoutChanged = true;
			return true;
		}

		public virtual bool CanExecute()
		{
			return true;
		}

		/// <summary>
		/// System-popup pages and system buttons can always execute. A movable atom can execute
		/// unless exclusive execution is running. Otherwise a missing Selected script allows
		/// execution only with allowEmptyScript and no exclusive execution, and an existing one is
		/// blocked only when it is exclusive and exclusive execution is running. It reads
		/// _mainWindow, so a main window is required.
		/// </summary>
		protected bool CanExecute(bool allowEmptyScript)
		{
			if (PageOf() is SystemPopup || HasCapability(Capability.SystemButton))
			{
				return true;
			}

			// True if a custom event or event frontloading is in effect now (PageSequenceAction.cs)
			bool isExecutingExclusive = _mainWindow.ProjectContext != null ? _mainWindow.ProjectContext.IsExecutingExclusive : false;

			if( _movableType != MovableObjectType.None && !isExecutingExclusive )
			{
				return true;
			}

			ScriptEvent evt = Events.GetValidEvent( ScriptEventType.Selected );

			if( evt == null )
			{
				return allowEmptyScript && !isExecutingExclusive;
			}

			return !( evt.GetExecInterruptType() == AseInterruptType.Exclusive && isExecutingExclusive );
		}

		protected void SetThemePropTextProps()
		{
			//
			// refers to closest helper, be it the root or this
			//
			GetThemePropHelper();
		}

		~Atom()
		{
			Dispose(false);
		}

		/// <summary>
		/// The excluded atom's own name is not compared, but its descendants still are. Names
		/// compare case-insensitively.
		/// </summary>
		protected virtual bool NameExistsRecursive(String name, Atom excludeObj)
		{
			if (excludeObj == null || excludeObj != this)
			{
				if (String.Equals(_name, name, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			if (HasChildren)
			{
				ReadOnlyCollection<Atom> children = ((AtomOpen)this).Children;
				for (int i = 0; i < children.Count; i++)
				{
					if (children[i].NameExistsRecursive(name, excludeObj))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Lists ancestors from the nearest parent up to and including the top atom. The list is
		/// empty for an atom without a parent, and it stops early during a reparent because the
		/// Parent getter then returns null.
		/// </summary>
		public ReadOnlyCollection<Atom> GetParentToTopPage()
		{
			List<Atom> atoms = new List<Atom>();
			GetParentToTopPageRecursiveHelper(atoms);
			return atoms.AsReadOnly();
		}

		private void GetParentToTopPageRecursiveHelper(List<Atom> atoms)
		{
			Atom parent = this.Parent;
			if (parent == null)
				return;

			atoms.Add(parent);
			Atom pageAtom = this.TopAtom;
			if (parent == pageAtom)
				return;

				parent.GetParentToTopPageRecursiveHelper(atoms);
		}

		/// <summary>
		/// The point size is rounded to the nearest whole point, so 10.5 becomes 11. A null helper
		/// is ignored.
		/// </summary>
		private void SetThemePropFont(ThemePropHelper prop, FontDescr font)
		{
			if (prop != null)
			{
				prop.FontFamily = font.Name;
				prop.FontSize = (int)(font.PtSize + 0.5);
				prop.FontStyle = font.Style;
			}
		}

		public bool HasUniqueId()
		{
			return _uniqueId != null;
		}

		public virtual void IncrementReferences(MpsContext context)
		{
			_events.IncrementReferences(context);
			if (_bkgImage != null)
			{
				_bkgImage.IncrementReferences(context, GetRefPath());
			}
		}

		/// <summary>
		/// Pulls shared state down from the new parent: the theme (except from the main window),
		/// the main window reference, and the top atom, which is this atom when its parent is the
		/// main window. TopLevel is kept in step with that. A detached atom that has focus loses
		/// it. Children are refreshed recursively, and the screen matrix is rebuilt last.
		/// </summary>
		protected virtual void OnSetParent()
		{
			// Can't copy theme if we're setting the parent to the runtime window -- it won't matter,
			// and in this case the theme stuff hasn't been loaded up quite yet.
			if (_parent != null)
			{
				if( _parent != _mainWindow )
				{
					Theme = _parent.Theme;
				}
				if (_mainWindow != _parent.MainWindow)
				{
					_mainWindow = _parent.MainWindow;
				}
				if( _parent == _mainWindow )
				{
					_topAtom = this;
				}
				else
				{
					_topAtom = _parent.TopAtom;
				}
			}
			else
			{
				_topAtom = null;
			}

			if( _parent != null && _parent == _mainWindow )
			{
				AddCapabilities( Capability.TopLevel );
			}
			else
			{
				RemoveCapabilities( Capability.TopLevel );
			}

			if (_topAtom == null && _mainWindow.Focus == this)
			{
				_mainWindow.Focus = null;

			}

			if (HasChildren)
			{
				ReadOnlyCollection<Atom> children = ((AtomOpen)this).Children;

				for (int i = 0; i < children.Count; i++)
				{
					Atom child = children[i];
					child.OnSetParent();
				}
			}

			OnTransformChanged(AtomTransformType.Position | AtomTransformType.Size);
		}

		public virtual void AfterMove() { }

		/// <summary>
		/// Converts points in up to two stages. First from atomFrom's local or client space to
		/// screen space using its screen matrix, where a null atomFrom means the points are already
		/// in screen space. Then from screen space into atomTo's space using an inverted copy of
		/// its matrix. For example, with a screen matrix that only translates by (100,50) and a
		/// client origin of (5,5), client point (0,0) becomes screen (105,55).
		/// </summary>
		public static void MapPoints(Atom atomFrom, bool inClient, Atom atomTo, bool toClient, ref Point[] points)
		{
			if (atomFrom != null)
			{
				if (inClient)
				{
					Rectangle rect = atomFrom.ClientRect;
					AtomMatrix localMatrix = new AtomMatrix();
					localMatrix.Translate(rect.X, rect.Y, AtomMatrixOrder.Prepend);
					localMatrix.TransformPoints(points);
				}
				atomFrom._screenMatrix.TransformPoints(points);
			}

			if (atomTo != null)
			{
				AtomMatrix mat = ((PelteMex.Core.AtomMatrix)atomTo._screenMatrix.Clone());

				mat.Invert();
				mat.TransformPoints(points);

				if (toClient)
				{
					Rectangle rect = atomTo.ClientRect;
					AtomMatrix localMatrix = new AtomMatrix();
					localMatrix.Translate(rect.X, rect.Y, AtomMatrixOrder.Prepend);
					localMatrix.Invert();
					localMatrix.TransformPoints(points);
				}
			}
		}

		public static void MapPoint(Atom atomFrom, bool inClient, Atom atomTo, bool toClient, ref Point point)
		{
			Point[] points = { point };
			MapPoints(atomFrom, inClient, atomTo, toClient, ref points);
			point = points[0];
		}

		public static void MapRect(Atom atomFrom, Boolean inClient, Atom atomTo, Boolean toClient, ref Rectangle pRect)
		{
			Point[] points = RectToPoints(pRect);
			MapPoints(atomFrom, inClient, atomTo, toClient, ref points);
			pRect = PointsToRect(points);
		}

		/// <summary>
		/// Returns the axis-aligned rectangle enclosing all points, which for rotated corners is
		/// larger than the original rectangle.
		/// </summary>
		private static Rectangle PointsToRect(Point[] pts)
		{
			int minX = pts[0].X;
			int minY = pts[0].Y;
			int maxX = pts[0].X;
			int maxY = pts[0].Y;
			for (int i = 1; i < pts.Length; i++)
			{
				if (pts[i].X < minX)
				{
					minX = pts[i].X;
				}
				else if (pts[i].X > maxX)
				{
					maxX = pts[i].X;
				}
				if (pts[i].Y < minY)
				{
					minY = pts[i].Y;
				}
				else if (pts[i].Y > maxY)
				{
					maxY = pts[i].Y;
				}
			}
			return new Rectangle(minX, minY, maxX - minX, maxY - minY);
		}

		/// <summary>
		/// Corners in the order top-left, top-right, bottom-right, bottom-left.
		/// </summary>
		private static Point[] RectToPoints(Rectangle pRect)
		{
			Point[] pts =
			{
				new Point(pRect.X, pRect.Y),
				new Point(pRect.X + pRect.Width, pRect.Y),
				new Point(pRect.X + pRect.Width, pRect.Y + pRect.Height),
				new Point(pRect.X, pRect.Y + pRect.Height)
			};
			return pts;
		}

		/// <summary>
		/// Applies a handle drag to a rectangle. offset supplies the raw drag and receives the
		/// delta actually applied. The result is true when the size changed. With bConstrained the
		/// other axis follows the old aspect ratio using integer division. For example,
		/// (0,0,100,50) dragged east by 30 gives a vertical change of 15 and becomes (0,0,130,65).
		/// </summary>
		public static bool ResizeRect(Rectangle rectOld, out Rectangle rectNew, ref Point offset, ResizeMode resizeMode, bool bConstrained, int minimumSize)
		{
			int deltaXLeft = 0;
			int deltaYTop = 0;
			int deltaXRight = 0;
			int deltaYBottom = 0;

			switch (resizeMode)
			{
				case ResizeMode.ResizeNW:
					deltaXLeft = offset.X;
					deltaYTop = offset.Y;
					if (bConstrained)
					{
						deltaYTop = (deltaXLeft * rectOld.Height) / rectOld.Width;
					}
					break;
				case ResizeMode.ResizeN:
					deltaYTop = offset.Y;
					if (bConstrained)
					{
						deltaXRight = -(deltaYTop * rectOld.Width) / rectOld.Height;
					}
					break;
				case ResizeMode.ResizeNE:
					deltaXRight = offset.X;
					deltaYTop = offset.Y;
					if (bConstrained)
					{
						deltaYTop = -(deltaXRight * rectOld.Height) / rectOld.Width;
					}
					break;
				case ResizeMode.ResizeE:
					deltaXRight = offset.X;
					if (bConstrained)
					{
						deltaYBottom = (deltaXRight * rectOld.Height) / rectOld.Width;
					}
					break;
				case ResizeMode.ResizeSE:
					deltaXRight = offset.X;
					deltaYBottom = offset.Y;
					if (bConstrained)
					{
						deltaYBottom = (deltaXRight * rectOld.Height) / rectOld.Width;
					}
					break;
				case ResizeMode.ResizeS:
					deltaYBottom = offset.Y;
					if (bConstrained)
					{
						deltaXRight = (deltaYBottom * rectOld.Width) / rectOld.Height;
					}
					break;
				case ResizeMode.ResizeSW:
					deltaXLeft = offset.X;
					deltaYBottom = offset.Y;
					if (bConstrained)
					{
						deltaYBottom = -(deltaXLeft * rectOld.Height) / rectOld.Width;
					}
					break;
				case ResizeMode.ResizeW:
					deltaXLeft = offset.X;
					if (bConstrained)
					{
						deltaYBottom = -(deltaXLeft * rectOld.Height) / rectOld.Width;
					}
					break;
			}

			rectNew = rectOld;

			// Right side
			if (deltaXRight != 0)
			{
				if (rectOld.Width + deltaXRight < -minimumSize)
				{
					// Cross over on left
					rectNew.X = rectOld.Right + deltaXRight;
					rectNew.Width = rectOld.X - rectNew.X;
				}
				else if (rectOld.Width + deltaXRight < minimumSize)
				{
					deltaXRight = minimumSize - rectOld.Width;
					rectNew.Width = rectOld.Width + deltaXRight;
				}
				else
				{
					rectNew.Width = rectOld.Width + deltaXRight;
				}
				offset.X = deltaXRight;

				// Left side
			}
			else if (deltaXLeft != 0)
			{
				if (rectOld.Width - deltaXLeft < -minimumSize)
				{
					// Cross over on right
					rectNew.Width = rectOld.X + deltaXLeft - rectOld.Right;
					rectNew.X = rectOld.Right;
				}
				else if (rectOld.Width - deltaXLeft < minimumSize)
				{
					deltaXLeft = rectOld.Width - minimumSize;
					rectNew.X = rectOld.X + deltaXLeft;
					rectNew.Width = rectOld.Width - deltaXLeft;
				}
				else
				{
					rectNew.X = rectOld.X + deltaXLeft;
					rectNew.Width = rectOld.Width - deltaXLeft;
				}
				offset.X = deltaXLeft;
			}

			// Top side
			if (deltaYTop != 0)
			{
				if (rectOld.Height - deltaYTop < -minimumSize)
				{
					// Cross over on bottom
					rectNew.Height = rectOld.Y + deltaYTop - rectOld.Bottom;
					rectNew.Y = rectOld.Bottom;
				}
				else if (rectOld.Height - deltaYTop < minimumSize)
				{
					deltaYTop = rectOld.Height - minimumSize;
					rectNew.Y = rectOld.Y + deltaYTop;
					rectNew.Height = rectOld.Height - deltaYTop;
				}
				else
				{
					rectNew.Y = rectOld.Y + deltaYTop;
					rectNew.Height = rectOld.Height - deltaYTop;
				}
				offset.Y = deltaYTop;

				// Bottom side
			}
			else if (deltaYBottom != 0)
			{
				if (rectOld.Height + deltaYBottom < -minimumSize)
				{
					// Cross over on top
					rectNew.Y = rectOld.Bottom + deltaYBottom;
					rectNew.Height = rectOld.Y - rectNew.Y;
				}
				else if (rectOld.Height + deltaYBottom < minimumSize)
				{
					deltaYBottom = minimumSize - rectOld.Height;
					rectNew.Height = rectOld.Height + deltaYBottom;
				}
				else
				{
					rectNew.Height = rectOld.Height + deltaYBottom;
				}
				offset.Y = deltaYBottom;
			}
			return (rectOld.Width != rectNew.Width || rectOld.Height != rectNew.Height);
		}

		/**	
 * Validates the overall rectangle to ensure a minimum amount of itself is visible
 * in the given client area.
 * The rectangle will be adjusted to fit within the client area if it is really
 * too far out of the client region.  The rectangle won't be resized, only moved,
 * such that a minimum part of itself is visible in the client area.
 */
		public static void ValidateBoundingBox(ref Rectangle rect, Rectangle rc_client)
		{
			ValidateBoundingBox(ref rect, rc_client, 5);
		}
		public static void ValidateBoundingBox(ref Rectangle rect, Rectangle rc_client, int amountVisible)
		{
			ValidateBoundingBox(ref rect, rc_client, new Size(amountVisible, amountVisible));
		}
		public static void ValidateBoundingBox(ref RectangleF rect, RectangleF rc_client, int amountVisible)
		{
			ValidateBoundingBox(ref rect, rc_client, (SizeF)new Size(amountVisible, amountVisible));
		}

		/// <summary>
		/// Moves the rectangle, never resizes it, so at least amountVisible of it stays inside the
		/// client area; that amount is first capped at the client size. For example, with client
		/// (0,0,200,100) and 5 visible, a rect at X 198 moves to X 195, and a 50-wide rect at X -60
		/// moves to X -45 so that its right edge is at 5.
		/// </summary>
		public static void ValidateBoundingBox(ref Rectangle rect, Rectangle rc_client, Size amountVisible)
		{
			if (amountVisible.Width > rc_client.Width)
			{
				amountVisible.Width = rc_client.Width;
			}
			if (amountVisible.Height > rc_client.Height)
			{
				amountVisible.Height = rc_client.Height;
			}

			if (rect.X > rc_client.X + rc_client.Width - amountVisible.Width)
			{
				rect.X = rc_client.X + rc_client.Width - amountVisible.Width;
			}
			else if (rect.Right < rc_client.X + amountVisible.Width)
			{
				rect.X = -rect.Width + rc_client.X + amountVisible.Width;
			}

			if (rect.Y > rc_client.Y + rc_client.Height - amountVisible.Height)
			{
				rect.Y = rc_client.Y + rc_client.Height - amountVisible.Height;
			}
			else if (rect.Bottom < rc_client.Y + amountVisible.Height)
			{
				rect.Y = -rect.Height + rc_client.Y + amountVisible.Height;
			}
		}
		/// <summary>
		/// Floating-point form with the same clamping rules as the integer version.
		/// </summary>
		public static void ValidateBoundingBox(ref RectangleF rect, RectangleF rc_client, SizeF amountVisible)
		{
			if (amountVisible.Width > rc_client.Width)
			{
				amountVisible.Width = rc_client.Width;
			}
			if (amountVisible.Height > rc_client.Height)
			{
				amountVisible.Height = rc_client.Height;
			}

			if (rect.X > rc_client.X + rc_client.Width - amountVisible.Width)
			{
				rect.X = rc_client.X + rc_client.Width - amountVisible.Width;
			}
			else if (rect.Right < rc_client.X + amountVisible.Width)
			{
				rect.X = -rect.Width + rc_client.X + amountVisible.Width;
			}

			if (rect.Y > rc_client.Y + rc_client.Height - amountVisible.Height)
			{
				rect.Y = rc_client.Y + rc_client.Height - amountVisible.Height;
			}
			else if (rect.Bottom < rc_client.Y + amountVisible.Height)
			{
				rect.Y = -rect.Height + rc_client.Y + amountVisible.Height;
			}
		}

		/**
 * Validates the overall rectangle to ensure a minimum amount of itself is visible
 * in the given client area.
 * The rectangle will be adjusted to fit within the client area if it is really
 * too far out of the client region.  The rectangle won't by resized, only moved,
 * such that a minimum part of itself is visible in the client area.
 * @param rect - overlying child rectangle
 * @param rc_client - bounding rectangle of the qualifying client area
 */
		public static void ValidateRect(ref Rectangle rect, Rectangle rc_client)
		{
			ValidateRect(ref rect, rc_client, 5);
		}
		public static void ValidateRect(ref Rectangle rect, Rectangle rc_container, int amountVisible)
		{
			ValidateRect(ref rect, rc_container, new Size(amountVisible, amountVisible));
		}
		/// <summary>
		/// Same idea as ValidateBoundingBox, but amountVisible is not capped, so a container
		/// smaller than that amount can push the rectangle past its far edge.
		/// </summary>
		public static void ValidateRect(ref Rectangle rect, Rectangle rc_container, Size amountVisible)
		{
			if (rect.X > rc_container.Right - amountVisible.Width)
			{
				rect.X = rc_container.Right - amountVisible.Width;
			}
			else if (rect.Right < rc_container.X + amountVisible.Width)
			{
				rect.X = rc_container.X + amountVisible.Width - rect.Width;
			}

			if (rect.Y > rc_container.Bottom - amountVisible.Height)
			{
				rect.Y = rc_container.Bottom - amountVisible.Height;
			}
			else if (rect.Bottom < rc_container.Y + amountVisible.Height)
			{
				rect.Y = rc_container.Y + amountVisible.Height - rect.Height;
			}
		}

		/// <summary>
		/// Removes caps throughout the subtree and records the previous Capabilities value for each
		/// atom whose value actually changed, so RestoreCapabilities can reassign them later.
		/// </summary>
		public static void SaveCapabilities(List<AtomCapabilityItem> capabilityItems, Atom atom, Capability capsToRemove)
		{
			if (atom == null || capabilityItems == null)
				return;

			Capability oldCapability = atom.Capabilities;
			atom.RemoveCapabilities(capsToRemove);
			if (atom.Capabilities != oldCapability)
			{
				capabilityItems.Add(new AtomCapabilityItem(atom, oldCapability));
			}

			if (atom.HasChildren)
			{
				ReadOnlyCollection<Atom> children = ((AtomOpen)atom).Children;
				for (int i = 0; i < children.Count; i++)
				{
					SaveCapabilities(capabilityItems, children[i], capsToRemove);
				}
			}
		}

		public static void RestoreCapabilities(List<AtomCapabilityItem> capabilityItems)
		{
			if (capabilityItems == null)
				return;

			for (int i = 0; i < capabilityItems.Count; i++)
			{
				capabilityItems[i].Atom.Capabilities = capabilityItems[i].Capability;
			}
		}

		/// <summary>
		/// Produces an element that holds its data in a value attribute, the form that Load reads
		/// for simple properties.
		/// </summary>
		public static void WriteXmlValue(XmlWriter writer, String elementName, String valString)
		{
			writer.WriteStartElement(elementName);
			writer.WriteAttributeString(Atom.XmlAttr_Value, valString);
			writer.WriteEndElement();
		}

		/**	
		 * Serializes an object to a length-prefixed base64 encoded string.
		 */
		public static String SerializeBase64(Object o)
		{
			MemoryStream ms = new MemoryStream();
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			bf.Serialize(ms, o);
			byte[] bOut = ms.GetBuffer();
			return bOut.Length + ":" + Convert.ToBase64String(bOut, 0, bOut.Length);
		}

		/** Unserializes an object from a length-prefixed base64 encoded string.
		*/
		public static Object DeserializeBase64(String s)
		{
			int ind = s.IndexOf(':');
			int size = Convert.ToInt32(s.Substring(0, ind));
			MemoryStream ms = new MemoryStream(Convert.FromBase64String(s.Substring(ind + 1)), 0, size);
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			return bf.Deserialize(ms);
		}

		public delegate bool AtomCallbackDelegate(Atom atom);
		/// <summary>
		/// Several names are aliases: None and Nothing equal NotNeeded, OverlayDraw equals
		/// NotVisible, and Done and Composite equal DidDraw, so code comparing results cannot tell
		/// aliases apart.
		/// </summary>
		public enum DrawResult
		{
			NotNeeded,//	Nothing was drawn because it was not needed.
			NotVisible,//	Nothing was drawn because the object is not visible.
			DidDraw,//	 Object drew itself.
			Partial,//	Only part of the object (some of its children) drew.
			None = NotNeeded,
			Nothing = NotNeeded,
			OverlayDraw = NotVisible,
			Done = DidDraw,
			Composite = DidDraw,
		}

		public delegate void ModalEndedEvent(Atom atom);

		public delegate void SetUndoPointDelegate(String name);

		/// <summary>
		/// MAX_THEME_CLASS is the base value. GetThemePropHelper treats it as a cue to use the
		/// parent's helper, and OnPasteStyle compares styles against it.
		/// </summary>
		public virtual ThemeClassType ClassType
		{
			get
			{
				return ThemeClassType.MAX_THEME_CLASS;
			}
		}

		/// <summary>
		/// Any theme property change only repaints the atom. Layout changes are handled separately
		/// by the setters that call PendLayout.
		/// </summary>
		public virtual void ThemePropUpdated()
		{
			Invalidate();
		}

		// ICrawlerFeedback methods.
		public void SetCrawlerFeedback(String label, int level)
		{
		}
	}
}
