/*
 * Handles restoring saved window state, converting between text positions and paragraph/offset
 * pairs, disposal, symbol display settings and speech entry points for the message window, along
 * with several small supporting types. Each symbol setting setter stores its value and calls
 * Resymbolate, which keeps the caret in place across the re-layout with a named marker embedded in
 * the text content. MessageWindowState carries positions as paragraph index and offset pairs, the
 * form read by SetPositionFromParaOffset and produced by PositionToParaOffset.
 * MultipleChoiceAnswerCollection links each added answer back to its question, and can shuffle
 * answers and later restore the order saved by TagVisibility. Divider turns a centre Location and
 * Thickness into a strip across its owner's client rectangle and saves those values to XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.Linq;
using System.Timers;
using System.Web;
using System.Threading.Tasks;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Themes;
using PelteMex.Rubicon.Input;
using Direct2D = PelteMex.Core.Direct2D;
using Timer = System.Timers.Timer;



namespace PelteMex.Atom
{
	/// <summary>
	/// Implementation of the AAC Message Window.
	/// </summary>
	public partial class MessageWindow : AtomOpen, IThemeable, IAtomSymbolatable, IWeakMessageHandler<UserSettingsChangedMessage>, IOnScreenKeyboardInput
	{

		#region Public Declarations
		public static string XmlNode_Object = "messageWindow";
		#endregion Public Declarations

		#region Delegates and Events
		public delegate void TextChangeHandler(object sender);
		public delegate void AfterSysKeyboardHandler(object sender);
		/// <summary>
		/// Reports both ends of a selection as TextPosition values.
		/// </summary>
		public delegate void SelectionChangedHandler(object sender, TextPosition selectionStart, TextPosition selectionEnd);
		public delegate void CurrentPosChangedHandler( object sender, TextPosition pos );

		#endregion Delegates and Events

		#region Public Methods


		/// <summary>
		/// Sets the current state and content of the window.
		/// </summary>
		/// <param name="state">The state to change to.</param>
		private void SetStateVariables(MessageWindowState state)
		{
			// Copies chat-mode data, flags, file name and clipboard data from a saved state.
			// Content, caret and selection fields of the state are not applied here.
			this.InChatMode = state.InChatMode;
			this.ChatSavedContent = state.ChatSavedContent;
			this.ChatParaIndex = state.ChatParaIndex;
			this.ChatParaOffset = state.ChatParaOffset;
			this.ClearNext = state.ClearNext;
			_isModified = state.IsModified;
			this.Filename = state.Filename;
			_clipboardMarkup = state.ClipboardMarkup;
			_lastSystemClipboard = state.LastSystemClipboard;
			// The undo stack is not assigned directly but built by
			// state.UndoStack.CreateCopy(this), so state.UndoStack must not be null.
			_undoStack = state.UndoStack.CreateCopy(this);
			_isSelecting = state.IsSelecting;
		}




		/// <summary>
		/// Turns a paragraph index and offset into a TextPosition and moves there with
		/// SafeMoveTo(false, …). If no position results, the caret stays where it was.
		/// </summary>
		private void MoveToParaOffset( int paraIdx, int offset )
		{
			TextPosition pos = TextContent.ParaOffsetToPosition( _textContent.NthParagraph(paraIdx), offset );
			if ( pos != null ) {
				SafeMoveTo( false, pos );
			}
		}

		/// <summary>
		/// Like MoveToParaOffset but checks the paragraph first and moves with SafeMoveToPosition,
		/// ignoring the isSpeakingPos it reports. An index with no paragraph or an offset with no
		/// position leaves the caret unchanged.
		/// </summary>
		void SetPositionFromParaOffset(int paraIdx, int offset)
		{
			var para = _textContent.NthParagraph( paraIdx );
			if (para != null) {
				var tpos = TextContent.ParaOffsetToPosition( para, offset);
				if (tpos != null) 
					SafeMoveToPosition(tpos, out bool isSpeakingPos);
			}
		}

		/// <summary>
		/// Inverse of SetPositionFromParaOffset. With no text content both outputs are 0. Otherwise
		/// the offset comes from the text content, while the paragraph index is read from
		/// pos.ParaIdx and the paragraph object returned is discarded.
		/// </summary>
		void PositionToParaOffset( TextPosition pos, out int paraIdx, out int offset )
		{
			if ( _textContent == null ) {
				paraIdx = 0;
				offset = 0;
				return;
			}
			_textContent.PositionToParaOffset( pos, out var para, out offset );
			paraIdx = pos.ParaIdx;
		}
		
		/// <summary>
		/// Content is resized on every draw, before the base class paints, so the painted layout
		/// matches the current size.
		/// </summary>
		public override DrawResult Draw(IAtomDC dc)
		{
			ResizeContent(false);
			return base.Draw(dc);
		}

		/// <summary>
		/// The base class is disposed first. The _disposed flag makes later calls do nothing more
		/// here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (!_disposed)
			{
				if (disposing)
				{
					// Managed resources (symbol window, timer, text content, scroll bar) are
					// released and their fields nulled, then the settings change tracker
					// registration is removed.
					this.CloseSymbolWindow();

					//Dispose the timer.
					if ( _symbolWindowTimer != null )
					{
						_symbolWindowTimer.Dispose();
						_symbolWindowTimer = null;
					}

					if (_textContent != null)
					{
						_textContent.Dispose();
						_textContent = null;
					}

					if (_ScrollV != null)
					{
						_ScrollV.Dispose();
						_ScrollV = null;
					}
					LWDataManager.Settings.RemoveSettingsChangeTracker(this);
				}
				// Indicate that the instance has been disposed.
				_disposed = true;
			}
		}
		public bool IsDisposed
		{
			get { return _disposed; }
		}
		#endregion Public Methods

		#region IAtomSymbolatable implementation

		/// <summary>
		/// Height, location and same-width changes call Resymbolate(false); only a change of what
		/// gets symbolated, or of the word list in a list-based mode, passes true.
		/// </summary>
		public int SymbolateHgt
		{
			set
			{
				_symbolateSymHt = value;
				Resymbolate(false);
			}
			get
			{
				return _symbolateSymHt;
			}
		}
		public SymbolateLocation SymbolateLoc
		{
			set
			{
				_symbolateLocation = value;
				Resymbolate( false );
			}
			get
			{
				return _symbolateLocation;
			}
		}
		public bool SymbolateAllSameWidth
		{
			set
			{
				_symbolateSameWidth = value;
				Resymbolate( false );
			}
			get
			{
				return _symbolateSameWidth;
			}
		}
		public SymbolateWordType SymbolateWhat
		{
			set
			{
				_symbolateWhat = value;
				Resymbolate(true);
			}
			get
			{
				return _symbolateWhat;
			}
		}
		/// <summary>
		/// The list is always stored, but it only triggers Resymbolate(true) when the mode is
		/// WordsOnList or WordsNotOnList. In other modes it is kept with no re-layout.
		/// </summary>
		public List<string> SymbolateWords
		{
			set
			{
				_symbolateWordList = value;
				if (this.SymbolateWhat == SymbolateWordType.WordsOnList ||
					this.SymbolateWhat == SymbolateWordType.WordsNotOnList)
					Resymbolate(true);
			}
			get
			{
				return _symbolateWordList;
			}
		}
		/// <summary>
		/// DoSymbolsChange must run before the fields are overwritten, because it compares the new
		/// values with the current ones. All five values are then applied with a single Resymbolate
		/// call. The getter builds a new SymbolateProperties from this window.
		/// </summary>
		public SymbolateProperties SymbolateProps
		{
			set
			{
				bool refetch = DoSymbolsChange(value);
				_symbolateSymHt = value.Height;
				_symbolateLocation = value.Location;
				_symbolateSameWidth = value.SymsAllSameWidth;
				_symbolateWordList = value.WordList;
				_symbolateWhat = value.SymbolateWhat;
				Resymbolate(refetch);
			}
			get
			{
				return new SymbolateProperties(this);
			}
		}

		/// <summary>
		/// Returns true when a refetch is needed: the mode differs, or, in a list-based mode, the
		/// word lists differ. Lists are compared by count and membership, ignoring order, so
		/// ["cat","dog"] against ["dog","cat"] gives false. With duplicates, ["cat","cat"] against
		/// ["cat","dog"] also gives false.
		/// </summary>
		private bool DoSymbolsChange(SymbolateProperties props)
		{
			if (_symbolateWhat != props.SymbolateWhat)
				return true;
			if (_symbolateWhat != SymbolateWordType.WordsNotOnList && _symbolateWhat != SymbolateWordType.WordsOnList)
				return false;
			if (_symbolateWordList == null)
				return props.WordList != null;
			if (props.WordList == null)
				return true;
			if (_symbolateWordList.Count != props.WordList.Count)
				return true;
			foreach (var word in _symbolateWordList)
			{
				if (!props.WordList.Contains(word))
					return true;
			}
			return false;
		}

		/// tell the text content to do any required resymbolating because either the symbol size
		/// or mode of symbolation changed
		private void Resymbolate(bool refetchSymbol )
		{
			if ( _textContent != null ) {
				// The selection is cleared before re-layout. The caret is saved as a named marker
				// inside the content and read back afterwards, so it follows the same text after
				// lines change. The start line is then recomputed to keep the caret visible, the
				// scroll bar is resized and the window is repainted.
				this.ClearSelection();
				_textContent.EmbedPositionMarker( _currentPosition, "ResizeCurPosition" );
				_textContent.Resymbolate( refetchSymbol );
				_currentPosition = _textContent.ExtractPositionMarker( "ResizeCurPosition" );
				_startLine = MakePositionVisible( null, _currentPosition );
				ResizeScrollBar();
				ResetStartLine( _startLine );
				Invalidate();
			}
		}

		/// <summary>
		/// Each Property* override forwards to the matching public property, so setting through
		/// either path triggers the same resymbolation.
		/// </summary>
		public override int PropertySymbolateHgt { 
			set
			{ 
				SymbolateHgt = value;
			}
			get
			{
				return SymbolateHgt;
			}
		}
		public override SymbolateLocation PropertySymbolateLoc { 
			set
			{ 
				SymbolateLoc = value;
			}
			get
			{
				return SymbolateLoc;
			}
		}
		public override SymbolateWordType PropertySymbolateWhat
		{
			set
			{ 
				SymbolateWhat = value;
			}
			get
			{
				return SymbolateWhat;
			}
		}
		public override List<string> PropertySymbolateWords
		{
			set
			{ 
				SymbolateWords = value;
			}
			get
			{
				return SymbolateWords;
			}
		}
		#endregion IAtomSymbolatable implementation

		#region Messagewindow's actual IAtomTTSCapable Implementation

		/// <summary>
		/// The getter reports the line leading of the paragraph at the caret only. The setter
		/// passes the value to SetLineAndParaLeading.
		/// </summary>
		public override int PropertyLineLeading
		{
			set { SetLineAndParaLeading((int)value); }
			get { return (int)_textContent.ParaFormatAt(this.CurrentPosition).LineLeading; }
		}

		/// <summary>
		/// When changeMode is true, symbol mode is switched on before the whole text is selected
		/// and symbolated. DoDesymbolateAll mirrors this with mode Off.
		/// </summary>
		public override void DoSymbolateAll(bool changeMode)
		{
			if (changeMode) this.SymbolMode = SymbolMode.On;
			this.SelectAll();
			this.SymbolateSelection();
		}

		public override void DoDesymbolateAll(bool changeMode)
		{
			if (changeMode) this.SymbolMode = SymbolMode.Off;
			this.SelectAll();
			this.DesymbolateSelection();
		}

		/// <summary>
		/// Speaks the complete speaking text, from GetSpeakingText(null, null), starting from the
		/// content's start position, with the given highlight styles and completion callback.
		/// </summary>
		public override void ReadAndHighlightYourText(TTSHighlightType hType, TTSRangeHighlightType highlightStyle1, Color highlightColor1, TTSRangeHighlightType highlightStyle2, Color highlightColor2, PelteMex.AtlasCore.NetStandard.Media.SoundFinishedCallback finishedCallback)
		{
			string s = _textContent.GetSpeakingText(null, null);
			this.SpeakTextAndHighlight(s, _textContent.StartPositionOf(), null, hType, highlightStyle1, highlightColor1, highlightStyle2, highlightColor2, finishedCallback);
		}
		
		/// <summary>
		/// Awaits the task without returning to the captured context. Any exception is caught and
		/// discarded, so the caller of this async void method gets no failure signal.
		/// </summary>
		private async void FireAndForget(Task task)
		{
			try
			{
				await task.ConfigureAwait(false);
			}
			catch(Exception e)
			{
			}
		}
		#endregion Messagewindow's actual IAtomTTSCapable Implementation
		
		
		#region accent map
		
		/// <summary>
		/// Maps a base letter and an accent kind to the accented character. There are 44 entries:
		/// a, e, i, o and u with grave, acute, umlaut and circumflex, c with cedilla and n with
		/// tilde, in both lower and upper case.
		/// </summary>
		private static AccentKeyMap[] _accentKeys = new[]
		{
				new AccentKeyMap('a', AccentKey.Grave, 'à'),
				new AccentKeyMap('a', AccentKey.Acute, 'á'),
				new AccentKeyMap('a', AccentKey.Umlaut, 'ä'),
				new AccentKeyMap('a', AccentKey.Circumflex, 'â'),
				new AccentKeyMap('c', AccentKey.Cedilla, 'ç'),
				new AccentKeyMap('e', AccentKey.Grave, 'è'),
				new AccentKeyMap('e', AccentKey.Acute, 'é'),
				new AccentKeyMap('e', AccentKey.Umlaut, 'ë'),
				new AccentKeyMap('e', AccentKey.Circumflex, 'ê'),
				new AccentKeyMap('i', AccentKey.Grave, 'ì'),
				new AccentKeyMap('i', AccentKey.Acute, 'í'),
				new AccentKeyMap('i', AccentKey.Umlaut, 'ï'),
				new AccentKeyMap('i', AccentKey.Circumflex, 'î'),
				new AccentKeyMap('n', AccentKey.Tilde, 'ñ'),
				new AccentKeyMap('o', AccentKey.Grave, 'ò'),
				new AccentKeyMap('o', AccentKey.Acute, 'ó'),
				new AccentKeyMap('o', AccentKey.Umlaut, 'ö'),
				new AccentKeyMap('o', AccentKey.Circumflex, 'ô'),
				new AccentKeyMap('u', AccentKey.Grave, 'ù'),
				new AccentKeyMap('u', AccentKey.Acute, 'ú'),
				new AccentKeyMap('u', AccentKey.Umlaut, 'ü'),
				new AccentKeyMap('u', AccentKey.Circumflex, 'û'),
				new AccentKeyMap('A', AccentKey.Grave, 'À'),
				new AccentKeyMap('A', AccentKey.Acute, 'Á'),
				new AccentKeyMap('A', AccentKey.Umlaut, 'Ä'),
				new AccentKeyMap('A', AccentKey.Circumflex, 'Â'),
				new AccentKeyMap('C', AccentKey.Cedilla, 'Ç'),
				new AccentKeyMap('E', AccentKey.Grave, 'È'),
				new AccentKeyMap('E', AccentKey.Acute, 'É'),
				new AccentKeyMap('E', AccentKey.Umlaut, 'Ë'),
				new AccentKeyMap('E', AccentKey.Circumflex, 'Ê'),
				new AccentKeyMap('I', AccentKey.Grave, 'Ì'),
				new AccentKeyMap('I', AccentKey.Acute, 'Í'),
				new AccentKeyMap('I', AccentKey.Umlaut, 'Ï'),
				new AccentKeyMap('I', AccentKey.Circumflex, 'Î'),
				new AccentKeyMap('N', AccentKey.Tilde, 'Ñ'),
				new AccentKeyMap('O', AccentKey.Grave, 'Ò'),
				new AccentKeyMap('O', AccentKey.Acute, 'Ó'),
				new AccentKeyMap('O', AccentKey.Umlaut, 'Ö'),
				new AccentKeyMap('O', AccentKey.Circumflex, 'Ô'),
				new AccentKeyMap('U', AccentKey.Grave, 'Ù'),
				new AccentKeyMap('U', AccentKey.Acute, 'Ú'),
				new AccentKeyMap('U', AccentKey.Umlaut, 'Ü'),
				new AccentKeyMap('U', AccentKey.Circumflex, 'Û')
		};
		#endregion

	}

	/// <summary>
	/// One row of the accent table. The constructor takes (inChar, accent, outChar), an argument
	/// order that differs from the property order.
	/// </summary>
	public class AccentKeyMap
	{
		public AccentKey Accent { get; set; }

		public char InChar { get; set; }

		public char OutChar { get; set; }

		public AccentKeyMap(char inChar, AccentKey acc, char outChar)
		{
			this.Accent = acc;
			this.InChar = inChar;
			this.OutChar = outChar; 
		}
	}

	/// <summary>
	/// Snapshot of a message window. Caret and selection ends are stored as paragraph index and
	/// offset pairs rather than TextPosition objects. ClearNext defaults to false.
	/// </summary>
	public class MessageWindowState
	{
		public string Content { get; set; }
		public int CurrentPara { get; set; }
		public int CurrentParaOffset { get; set; }
		public int StartSelPara { get; set; }
		public int StartSelParaOffset { get;set; }
		public int EndSelPara { get; set; }
		public int EndSelParaOffset { get; set; }

		public bool InChatMode { get; set; }
		public bool ClearNext { get; set; } = false;
		public bool IsModified { get; set; }
		public string Filename { get; set; }
		public string ClipboardMarkup { get;set; }
		public string LastSystemClipboard { get; set; }
		public string ChatSavedContent { get; set; }
		public int ChatParaIndex { get; set; }
		public int ChatParaOffset { get;set; }
		public MWUndoStack UndoStack { get; set; }
		public bool IsSelecting { get; set; }
	}

	/// <summary>
	/// Holds its own TextPosition instances built from the arguments rather than keeping the
	/// caller's objects.
	/// </summary>
	public class TextRange
	{
		public TextPosition StartPos;
		public TextPosition EndPos;

		public TextRange( TextPosition startPos, TextPosition endPos )
		{
			StartPos = new TextPosition( startPos );
			EndPos = new TextPosition( endPos );
		}

		/// <summary>
		/// Converts both ends to coordinates relative to the window's start line. x1 moves right by
		/// 1 and both y values move down by the height of the start position's line; for example,
		/// height 20 and start (10,40) give (11,60). The end point is shifted by the start line's
		/// height even if it lies on another line. Returns false with all zeros when no line holds
		/// StartPos.
		/// </summary>
		public bool GetXYs( MessageWindow mw, out float x1, out float y1, out float x2, out float y2)
		{
			TextLine tl = mw.TextContent.LineFromPosition( StartPos );
			if (tl != null) {
				float lineHt = tl.GetHeight();
				mw.TextContent.PositionToXY( mw.StartLine, StartPos, out x1, out y1 );
				mw.TextContent.PositionToXY( mw.StartLine, EndPos, out x2, out y2 );
				x1 += 1.0f;
				y1 += lineHt;
				y2 += lineHt;
				return true;
			} else {
				x1 = y1 = x2 = y2 = 0.0f;
				return false;
			}
		}
	}

	/// <summary>
	/// An answer which appears within a MultipleChoiceQuestion Atom.
	/// </summary>
	public class MultipleChoiceAnswer : Checkbox
	{
		//The MCQ atom which owns this answer.
		public MultipleChoiceQuestion Question = null;

		/// <summary>
		/// Whether or not this answer is the correct answer.
		/// </summary>
		public bool Correct = false;

		//XMLly stuff.
		public static string XmlNode_Object = "MultipleChoiceAnswer";

		//Value Nodes
		private string XmlNode_Correct = "correct";


		/// <summary>
		/// Version attribute written by Save. Load reads the version attribute but its logic does
		/// not depend on it.
		/// </summary>
		private string XmlVersion = "1.0";


		/// <summary>
		/// Constructor where window's gonna get assigned.
		/// </summary>
		/// <param name="mainWindow">Main window which the answer appears in.</param>
		public MultipleChoiceAnswer(MainWindow mainWindow) : base(mainWindow)
		{
			// The answer starts as incorrect until Load, CopyOrClone or the two-argument
			// constructor sets Correct.
			Correct = false;
		}
		public MultipleChoiceAnswer( MainWindow mainWindow, bool correct ) : base( mainWindow )
		{
			this.Correct = correct;
		}
		#region Overes

			/// <summary>
			/// the XML node of the atom
			/// </summary>
			public override string XmlNode_ObjectProp
			{
				get { return XmlNode_Object; }
			}
			/// <summary>
			/// The name of the type of object that is used for naming duplicate Atoms
			/// </summary>
			public override string FriendlyObjectName
			{
				get { return "Multiple Choice Answer"; }
			}
			/// <summary>
			/// Loads any XML specific to MultipleChoice objects
			/// </summary>
			/// <param name="node">the parent <multipleChoice> node</param>
			/// <param name="bDisplay">if true, the Atom will be drawn immediately</param>
			/// <returns></returns>
			public override bool Load(XPathNavigator node, bool bDisplay)
			{
				// Walks the child elements. A "correct" child has its value attribute parsed with
				// XmlConvert.ToBoolean, which throws on text other than the XML boolean forms. The
				// nested checkbox element, named by the base XmlNode_ObjectProp, is passed to
				// base.Load. Always returns true.
				var version = node.GetAttribute("version", string.Empty);
				// MultipleChoiceAnswer loading
				foreach (var child in node.SelectChildren(XPathNodeType.Element))
				{
					var current = (XPathNavigator) child;
					var childName = current.Name;
					var value = current.GetAttribute(XmlAttr_Value, string.Empty);
					if (childName.Equals(XmlNode_Correct, StringComparison.OrdinalIgnoreCase))
						this.Correct = XmlConvert.ToBoolean(value);
					else if (childName.Equals(base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase)) // "checkbox" node
					{
						base.Load(current, bDisplay);
					}
				}
				return (true);
			}
			/// <summary>
			/// Writes the current state of the atom to an XML object
			/// </summary>
			/// <param name="writer">The XmlWriter to write with</param>
			public override void Save(XmlWriter writer)
			{
				// Writes the checkbox data nested inside this element, after the correct value.
				// This is the layout Load expects when it finds the checkbox as a child.
				writer.WriteStartElement(XmlNode_Object);
				writer.WriteAttributeString("version", XmlVersion);
				writer.WriteAttributeString(XmlNode_Name, _name);
				Atom.WriteXmlValue(writer, XmlNode_Correct, XmlConvert.ToString(this.Correct));
				base.Save(writer);
				writer.WriteEndElement();
			}

			/// <summary>
			/// Copies another MultipleChoice, or a Checkbox
			/// </summary>
			/// <param name="sourceAtom">srouce MultipleChoice or Checkbox</param>
			/// <param name="isCopy">if true, do not generate a new key</param>
			/// <param name="fullCopy">if true, do not generate a new key</param>
			protected override void CopyOrClone(Atom sourceAtom, bool isCopy, bool fullCopy)
			{
				// A MultipleChoiceAnswer source copies the checkbox fields plus Correct. A plain
				// Checkbox copies only the checkbox fields and leaves Correct unchanged. Any other
				// atom type is ignored.
				var qSource = sourceAtom as MultipleChoiceAnswer;
				if (qSource == null)
				{
					var source = sourceAtom as Checkbox;
					if (source != null)
						base.CopyOrClone(source, isCopy, fullCopy);
					else
						return;
				}
				else
				{
					base.CopyOrClone(qSource, isCopy, fullCopy);
					this.Correct = qSource.Correct;
				}
			}
		
			#endregion

		/// <summary>
		/// A radio-type answer reports itself to its question on every check change. Other types
		/// report only when they become checked. In both cases the question records the answer as
		/// selected and runs its Selected script event. Answers with no question do nothing.
		/// </summary>
		protected override void PostCheckChanged()
		{
			if (this.Question != null)
			{
				if (this.CheckboxType == CheckboxType.Radio || this.Checked)
				{
					Question.SelectedAnswer = this;
					Question.HandleEvent(ScriptEventType.Selected);
				}
			}
		}
	}
	/// <summary>
	/// Specialized collection type for managing answers to a MultipleChoice question -
	/// responsible for managing the shuffling/reordering
	/// </summary>
	public class MultipleChoiceAnswerCollection : IEnumerable
	{
		//The list this wraps around
		private List<MultipleChoiceAnswer> _answers;

		//A mahcina for shufflin' things.
		private static Random _rand = new Random();

		//There can -only- be one MultipleChoice per.
		private MultipleChoiceQuestion _owner;

		//What order the z axis was in.
		private List<MultipleChoiceAnswer> _zOrderStart;

		/// <summary>
		/// Starts empty, with an empty saved order.
		/// </summary>
		public MultipleChoiceAnswerCollection( MultipleChoiceQuestion owner )
		{
			_owner = owner;
			_answers = new List<MultipleChoiceAnswer>();
			_zOrderStart = new List<MultipleChoiceAnswer>();
		}

		/// <summary>
		/// Gets the answer's owner.
		/// </summary>
		public MultipleChoiceQuestion Owner
		{
			get { return _owner; }
		}

		/// <summary>
		/// Creates a new MultipleChoiceAnswer which will be a member of the list
		/// </summary>
		/// <param name="text">Text of the answer.</param>
		/// <returns></returns>
		public MultipleChoiceAnswer Add( string text )
		{
			return this.Add( text, false );
		}

		/// <summary>
		/// Creates a new MultipleChoiceAnswer which will be a member of the list
		/// </summary>
		/// <param name="markup">Markedup Text of the answer.</param>
		/// <param name="correct">Whether this answer is correct.</param>
		/// <returns></returns>
		public MultipleChoiceAnswer Add( string markup, bool correct )
		{
		    // The first answer is created from the owner's main window. Later answers copy the
		    // first so they share its look, and then get their own text and correct flag, no
		    // symbols, a frame and a kept aspect ratio. The element returned is the one just
		    // appended.
		    MultipleChoiceAnswer prete = null;
			if (_answers.Count == 0)
			    prete = new MultipleChoiceAnswer(this._owner.MainWindow);
			else
			{
			    prete = new MultipleChoiceAnswer(this._answers[0].MainWindow);
			    prete.Copy(_answers[0]);
			}
		    prete.MarkedUpText = markup;
		    prete.Correct = correct;
		    prete.CheckedSymbolRef = null;
		    prete.UncheckedSymbolRef = null;
		    prete.ShowFrame = true;
		    prete.MaintainAspect = true;
		    this.Add(prete);
			return _answers[_answers.Count - 1];
		}

		public void Add(MultipleChoiceAnswer added )
		{
			// Points the answer back at this collection's question. Duplicates are not checked, so
			// the same answer can be added twice.
			added.Question = this._owner;
			_answers.Add( added );
		}

		public void Remove( MultipleChoiceAnswer answerIn )
		{
			if (answerIn != null)
			{
				// Removes only the first answer equal to the argument. A null or absent answer
				// leaves the list unchanged.
				MultipleChoiceAnswer remove = null;
				foreach (MultipleChoiceAnswer answer in this._answers)
					if (answer.Equals(answerIn))
					{
						remove = answer;
						break;
					}
				if (remove != null)
					_answers.Remove(remove);
			}
		}

		/// <summary>
		/// Gets the number of MultipleChoiceAnswer objects current in the list.
		/// </summary>
		public int Count
		{
			get { return _answers.Count; }
		}

		/// <summary>
		/// Clears the list of all answers
		/// </summary>
		public void Clear()
		{
			_answers.Clear();
		}

		/// <summary>
		/// Gets the index of an answer in the list
		/// </summary>
		/// <param name="answerText">The text of the answer - the first answer w/ a matching smartText will be returned</param>
		/// <returns>The index if the answer, or -1 if the answer is not in the list</returns>
		public int IndexOf( string answerText )
		{
			// Compares the answer's Text with ==, which is exact and case-sensitive. Returns the
			// first match, or -1.
			for (int i = 0; i < _answers.Count; ++i )
				if (_answers[i].Text == answerText )
					return i;
			return -1;
		}

		public int IndexOf( MultipleChoiceAnswer answer )
		{
			for ( int i = 0; i < _answers.Count; ++i )
				if ( _answers[i].Equals( answer ) )
					return i;
			return -1;
		}

		/// <summary>
		/// Shuffles the answers.
		/// </summary>
		public void Randomize()
		{
			// Repeatedly moves a uniformly chosen answer from the remaining list into a buffer
			// until all have moved. For example, with 3 answers picks are made from 3, then 2,
			// then 1, so every order is equally likely. The emptied list is then replaced by the
			// buffer. The shared static Random serves all collections.
			if ( _answers.Count > 0 ) {
				int numAnswers = _answers.Count;
				List<MultipleChoiceAnswer> buffer = new List<MultipleChoiceAnswer>();
				while ( buffer.Count != numAnswers ) {
					var answer = _answers[_rand.Next( _answers.Count )];
					buffer.Add( answer );
					_answers.Remove( answer );
				}
				_answers = buffer;
			}
		}

		/// <summary>
		/// Tags the current order of the answers - tagged answers can are tagged for 
		/// easy retrieval to the original arrangement.
		/// </summary>
		public void TagVisibility()
		{
			// Records the current order so ResetVisibility and ZOrderedAnswers can return to it.
			_zOrderStart.Clear();
			foreach (MultipleChoiceAnswer a in _answers)
				_zOrderStart.Add( a );
		}

		/// <summary>
		/// Undoes the shiffling of the answers
		/// </summary>
		public void ResetVisibility()
		{
			// Restores the recorded order only when the counts match. For example, if 4 answers
			// were tagged and a fifth was added, the reset is skipped and the current order stays.
			if (_zOrderStart.Count != _answers.Count)
				return;

			_answers.Clear();
			foreach (MultipleChoiceAnswer a in _zOrderStart)
				_answers.Add(a);
		}

		/// <summary>
		/// The answers in their original order - discard this object after enumerating
		/// </summary>
		public MultipleChoiceAnswerCollection ZOrderedAnswers
		{
			get
			{
				// Returns a new collection holding the recorded order. Adding to it sets each
				// answer's Question to the same owner.
				MultipleChoiceAnswerCollection collect = new MultipleChoiceAnswerCollection( this._owner );
				foreach (MultipleChoiceAnswer a in _zOrderStart)
					collect.Add(a);
				return collect;
			}
		}

		public MultipleChoiceAnswer this[int index]
		{
			get
			{
				// Out-of-range reads return null and out-of-range writes are ignored. The setter
				// does not set the new answer's Question.
				if (index < 0 || index > _answers.Count - 1) 
					return null;
				return _answers[index];
			}
			set
			{
				if (index >= 0 && index < _answers.Count)
					_answers[index] = value;
			}
		}

		/// <summary>
		/// Copies the contents of another collection
		/// </summary>
		/// <param name="copy"></param>
		public void Copy( MultipleChoiceAnswerCollection copy )
		{
			// The self-copy guard is needed because Clear would otherwise empty the source before
			// its answers are read. Each answer is recreated with Copy. The saved order is not
			// copied.
			if ( this.Equals( copy ) ) // if tryna copy self
				return;
			this.Clear();
			this._owner = copy._owner;
			foreach (MultipleChoiceAnswer answer in copy._answers)
			{
				var add = new MultipleChoiceAnswer(answer.MainWindow);
				add.Copy(answer);
				this.Add(add);
			}
		}
		#region IEnumerable Implementation
		public IEnumerator GetEnumerator()
		{
			// Enumerates the current order, after any shuffle.
			return _answers.GetEnumerator();
		}
		#endregion
	
		
		/// <summary>
		/// Returns a smart text representation of this list
		/// </summary>
		/// <returns></returns>
		public string PropRepresentation()
		{
			// Returns "No Answers" for an empty list, otherwise the count followed by " Answers",
			// e.g. 3 gives "3 Answers".
			if ( this._answers.Count == 0 )
				return "No Answers";
			return this._answers.Count + " Answers";
		}
	}
	
	public class Divider
	{
		/// <summary>
		/// Hit-testing grows the strip by 3 pixels on each side, so a 4-pixel divider gives a
		/// 10-pixel target.
		/// </summary>
		private const int NUDGE_WIDTH = 3;
			
		private Atom _owner;
		public int Thickness;
		public int Location;
		public global::AtlasCore.Base.RubiconRefactorInterfaces.Orientation Orientation;
		public static string XmlNode_Object = "divider";
		private string XmlNode_Version = "version";
		private string XmlNode_Orientation = "orientation";
		private string XmlNode_Thickness = "thickness";
		private string XmlNode_Location = "location";
		private string XmlVersion = "1.0";


		/// <summary>
		/// Location -1 and Thickness 0 remain until Load or the caller sets them.
		/// </summary>
		public Divider(Atom owner)
		{
			_owner = owner;
			Location = -1;
			Thickness = 0;
		}

		public bool Contains( Point p )
		{
			return Rectangle.Inflate( ToRect, NUDGE_WIDTH, NUDGE_WIDTH ).Contains( p );
		}
		/// <summary>
		/// Location is the centre line and half the thickness uses integer division. Location 100
		/// with Thickness 5 gives Top 98 and Bottom 102, and setting Top to 98 gives Location 100
		/// again. Left and Right reuse the same values for vertical dividers.
		/// </summary>
		public int Top
		{
			get { return Location - Thickness / 2; }
			set { Location = value + Thickness / 2; }
		}
		public int Bottom
		{
			get { return Location + Thickness / 2; }
			set { Location = value - Thickness / 2; }
		}
		public int Left
		{
			get {return Top;}
			set {Top = value;}
		}
		public int Right
		{
			get {return Bottom;}
			set {Bottom = value;}
		}
		/// <summary>
		/// A vertical divider spans the owner's full client height, starting at Location minus half
		/// the thickness; a horizontal one spans its full width. For example, vertical, Location
		/// 100 and Thickness 5 give X 98 and Width 5.
		/// </summary>
		public Rectangle ToRect
		{
			get
			{
				Rectangle rect = Rectangle.Empty;
				Rectangle cr = _owner.ClientRect;
				int midpoint = Thickness / 2;
				if (Orientation == global::AtlasCore.Base.RubiconRefactorInterfaces.Orientation.Vertical)
				{
					rect.X = Location - midpoint;
					rect.Y = cr.Y;
					rect.Width = Thickness;
					rect.Height = cr.Height;
				}
				else
				{
					rect.X = cr.X;
					rect.Y = Location - midpoint;
					rect.Width = cr.Width;
					rect.Height = Thickness;
				}
				return rect;
			}
		}

		public void Invalidate()
		{
		}

		/// <summary>
		/// Each child's value attribute is converted with fallbacks of Vertical for orientation and
		/// 0 for numbers. A missing child leaves the existing field, so Location can stay -1.
		/// </summary>
		public void Load(XPathNavigator node)
		{
			var childern = node.SelectChildren(XPathNodeType.Element);
			while (childern.MoveNext())
			{
				var current = childern.Current;
				var childName = current.Name;
				var value = current.GetAttribute("value", string.Empty);
				if (childName.Equals(XmlNode_Orientation, StringComparison.OrdinalIgnoreCase))
					Orientation = (global::AtlasCore.Base.RubiconRefactorInterfaces.Orientation)TextConverter.Enum(typeof(global::AtlasCore.Base.RubiconRefactorInterfaces.Orientation), value, global::AtlasCore.Base.RubiconRefactorInterfaces.Orientation.Vertical);
				else if (childName.Equals(XmlNode_Thickness, StringComparison.OrdinalIgnoreCase))
					Thickness = TextConverter.Int(value, 0);
				else if (childName.Equals(XmlNode_Location, StringComparison.OrdinalIgnoreCase))
					Location = TextConverter.Int(value, 0);
			}
		}
		/// <summary>
		/// Writes orientation name, thickness and location under the same child names that Load
		/// reads.
		/// </summary>
		public void Save( XmlWriter writer )
		{
			writer.WriteStartElement( XmlNode_Object );
			//write version
			writer.WriteAttributeString( XmlNode_Version, XmlVersion );
	//        // write Orientation
			Atom.WriteXmlValue( writer, XmlNode_Orientation, Orientation.ToString() );

	//        // write thickness
			Atom.WriteXmlValue( writer, XmlNode_Thickness, Thickness.ToString() );

	//        // write resting location
			Atom.WriteXmlValue( writer, XmlNode_Location, Location.ToString() );

			writer.WriteEndElement();
		}

		/// <summary>
		/// the dirty rect
		/// </summary>
		private Rectangle OverlayDCMappedRect
		{
			get { return ToRect; }
		}

		/// <summary>
		/// Takes a value and ensures that part of the thing is within the owner's Rect
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private int ConstrainToOwner(int value)
		{
			// Clamps a horizontal divider's value between the owner's top and bottom, and a
			// vertical one's between its left and right. For example, top 10, bottom 200 and value
			// 250 give 200.
			Rectangle ownerRect = _owner.ClientRect;
			if (Orientation == global::AtlasCore.Base.RubiconRefactorInterfaces.Orientation.Horizontal)
			{
				if (value < ownerRect.Top)
					value = ownerRect.Top;
				if (value > ownerRect.Bottom)
					value = ownerRect.Bottom;
			}
			else
			{
				if (value < ownerRect.Left)
					value = ownerRect.Left;
				if (value > ownerRect.Right)
					value = ownerRect.Right;
			}
			return value;
		}
	}
}
