/*
 * Reads and writes a message window's settings as XML and handles its hit testing, selection,
 * word-form changes, focus, screen-model reporting and spell-mode settings. Load walks the child
 * elements of the given node. Each element name sets one field from its value attribute, and the
 * text content is rebuilt only after every setting has been read. Save writes the same element
 * names back, so the two must stay in step. Selection is held in _selectionStart and
 * _selectionEnd, whose end is exclusive; highlights, deletion and the caret rectangle are all
 * derived from that pair. Visible lines are walked from _startLine to _endLine through NextLine.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.Windows;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using Brevity;
using PelteMex.Themes;
using PelteMex.Rubicon.Input;
using AtlasCore.Refactor.AppManager;

namespace PelteMex.Atom
{
	public partial class MessageWindow : AtomOpen, IThemeable, IAtomSymbolatable, IWeakMessageHandler<UserSettingsChangedMessage>, IOnScreenKeyboardInput
	{

		#region Loading
		/// <summary>
		/// Element names the loop does not recognise are skipped. Each TextConverter call is given
		/// a default to use for the value, and the method returns true on every path shown.
		/// </summary>
		public override bool Load(System.Xml.XPath.XPathNavigator node, bool bDisplay) 
		{
			// Stays null unless a content element appears. When it is null, the existing text
			// content is kept; an empty string still rebuilds the content.
			string content = null;

			node.GetAttribute("version", string.Empty);

			// Only element children are visited, in document order. When two elements set the same
			// field, the later one wins.
			XPathNodeIterator msgWndNodeIterator = node.SelectChildren(XPathNodeType.Element);

			while (msgWndNodeIterator.MoveNext())
			{
				// Names are compared ignoring case, so "BkgColor" and "bkgcolor" both match this
				// branch.
				if (String.Equals(msgWndNodeIterator.Current.Name, "bkgColor", StringComparison.OrdinalIgnoreCase))
				{
					BkgColor = TextConverter.Color(msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty));
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "defaultFormat", StringComparison.OrdinalIgnoreCase))
				{
					_defaultTextFormat = TextFormatting.Load(msgWndNodeIterator.Current);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "responseType", StringComparison.OrdinalIgnoreCase))
				{
					// Speak is the default passed for the response type.
					ResponseType = (MsgWndResponse)TextConverter.Enum(typeof(MsgWndResponse), msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), (Enum)MsgWndResponse.Speak);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "isPassword", StringComparison.OrdinalIgnoreCase))
				{
					_isPassword = TextConverter.Bool(msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), false);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "saveInUseMode", StringComparison.OrdinalIgnoreCase))
				{
					// The element name saveInUseMode maps to _saveInPlayMode. Save writes that
					// same name, so the value survives a save and reload.
					_saveInPlayMode = TextConverter.Bool(msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), false);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "saveUserText", StringComparison.OrdinalIgnoreCase))
				{
					SaveUserText = TextConverter.Bool(msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), false);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "selectable", StringComparison.OrdinalIgnoreCase))
				{
					Selectable = TextConverter.Bool(msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), false);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "symbolateLocation", StringComparison.OrdinalIgnoreCase))
				{
					SymbolateLoc = (SymbolateLocation)TextConverter.Enum(typeof(SymbolateLocation), msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), (Enum)SymbolateLocation.OnTop);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "symbolateHeight", StringComparison.OrdinalIgnoreCase))
				{
					SymbolateHgt = TextConverter.Int(msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), 0);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "symbolateWhat", StringComparison.OrdinalIgnoreCase))
				{
					SymbolateWhat = (SymbolateWordType)TextConverter.Enum(typeof(SymbolateWordType), msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty),
						(Enum)SymbolateWordType.All);
					continue;
				}
                else if (String.Equals(msgWndNodeIterator.Current.Name, "symbolateSameWidth", StringComparison.OrdinalIgnoreCase))
				{
					_symbolateSameWidth = TextConverter.Bool(msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), false);
                    continue;
				}
                else if (String.Equals(msgWndNodeIterator.Current.Name, "msgWndMode", StringComparison.OrdinalIgnoreCase))
				{
					// The value is compared case-sensitively, and any value other than the two
					// listed leaves the mode as it was. Both this element and symbolMode write
					// _messageWindowSymbolMode, and Save writes only symbolMode.
					string newValue = msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty);
					if (newValue.Equals("NoSymbols"))
					{
						_messageWindowSymbolMode = SymbolMode.Off;
					}
					else if (newValue.Equals("Symbolate"))
					{
						_messageWindowSymbolMode = SymbolMode.On;
					}
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "symbolMode", StringComparison.OrdinalIgnoreCase))
				{
					_messageWindowSymbolMode = (SymbolMode)TextConverter.Enum(typeof(SymbolMode), msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty),
						(Enum)SymbolMode.Off);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "editMode", StringComparison.OrdinalIgnoreCase))
				{
					_editMode = (MessageWindowEditMode)TextConverter.Enum(typeof(MessageWindowEditMode), msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty),
						(Enum)MessageWindowEditMode.PlayMode);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "spellMode", StringComparison.OrdinalIgnoreCase))
				{
					_spellMode = (MessageWindowSpellMode)TextConverter.Enum(typeof(MessageWindowSpellMode), msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty),
						(Enum)MessageWindowSpellMode.None);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "scrollMode", StringComparison.OrdinalIgnoreCase))
				{
					_scrollMode = (MessageWindowScrollMode)TextConverter.Enum(typeof(MessageWindowScrollMode), msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty),
						(Enum)MessageWindowScrollMode.Scroll);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "hjust", StringComparison.OrdinalIgnoreCase))
				{
					_hJust = (HorizontalJust)TextConverter.Enum(typeof(HorizontalJust), msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), (Enum)HorizontalJust.Left);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "vjust", StringComparison.OrdinalIgnoreCase))
				{
					_vJust = (VerticalJust)TextConverter.Enum(typeof(VerticalJust), msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty), (Enum)VerticalJust.Top);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "scrollMode", StringComparison.OrdinalIgnoreCase))
				{
					_scrollMode = (MessageWindowScrollMode)TextConverter.Enum(typeof(MessageWindowScrollMode), msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty),
						(Enum)MessageWindowScrollMode.Scroll);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "content", StringComparison.OrdinalIgnoreCase))
				{
					// Only the raw markup is captured here. It is inserted after the loop, once
					// the justification, password flag and formatting that InitializeTextContent
					// reads have all been loaded, whatever order the elements came in.
					content = msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty);
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "symbolateWords", StringComparison.OrdinalIgnoreCase))
				{
					// The value is a '|'-separated list with each entry trimmed. For example, "dog
					// | cat|" yields "dog", "cat" and an empty entry. A missing or empty value
					// gives null rather than an empty list.
					string symWords = msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty);

					if (string.IsNullOrEmpty(symWords))
					{
						SymbolateWords = null;
					}
					else
					{
						string[] words = symWords.Split('|');

						if (words != null)
						{
							SymbolateWords = new List<string>();
							for (int i = 0; i < words.Length; i++)
								SymbolateWords.Add(words[i].Trim());
						}
					}

					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, base.XmlNode_ObjectProp, StringComparison.OrdinalIgnoreCase))
				{
					// Base-class properties are loaded from this nested element, not from the node
					// that Load itself received.
					base.Load(msgWndNodeIterator.Current, bDisplay);
					continue;
				}
				else if (String.Equals(msgWndNodeIterator.Current.Name, "keyboardIntent", StringComparison.OrdinalIgnoreCase))
				{
					KeyboardIntent = (KeyboardIntent)TextConverter.Enum(typeof(KeyboardIntent), msgWndNodeIterator.Current.GetAttribute(XmlAttr_Value, string.Empty),
						(Enum)KeyboardIntent.None);
					continue;
				}
			}

			// Only adds the capability bit; a PlayMode value does not remove a bit already set.
			if (_editMode == MessageWindowEditMode.DesignMode || _editMode == MessageWindowEditMode.PlayAndDesignMode)
			    Capabilities |= Capability.AcceptChildren;

			// Page mode hides the scroll bar; other scroll modes leave the scroll bar setting
			// unchanged.
			if (_scrollMode == MessageWindowScrollMode.Page)
			    SetNoScrollBar(true);
			    
			if (content != null)
			{
                // Rebuilds the content before inserting, keeping the old first paragraph's format
                // and vertical justification if content already existed.
                InitializeTextContent();
                InsertText(content);
            }
            
            if (_textContent != null)
            {
                // The caret goes to the start of the content. The password flag is reapplied even
                // when no content element was read, so existing text follows the loaded isPassword
                // value.
                SafeMoveTo(false, new TextPosition(_textContent));
                _textContent.IsPassword = _isPassword;
            }

			return true;
		}

		/// <summary>
		/// Save this atom to an Xml element
		/// </summary>
		override public void Save(XmlWriter outputWriter)
		{
			// Writes one object element with a child element per setting, each carrying a value
			// attribute. Each child's name must match the string Load tests for it.
			outputWriter.WriteStartElement(XmlNode_Object);	// label_obj
			outputWriter.WriteAttributeString("version", _currentVersion);
			outputWriter.WriteAttributeString(XmlNode_Name, Name);

			outputWriter.WriteStartElement("defaultFormat"); // label_format
			// Read back by TextFormatting.Load into _defaultTextFormat.
			GetTextFormattingStyle().Save(outputWriter);
			outputWriter.WriteEndElement();   // label_format

			// Save the message window's background color.
			outputWriter.WriteStartElement("bkgColor"); // label_Props
			outputWriter.WriteAttributeString(XmlAttr_Value, TextConverter.ToString(BkgColor));
			outputWriter.WriteEndElement();	

			// Save the message window's response type.
			outputWriter.WriteStartElement("responseType"); // label_Props
			outputWriter.WriteAttributeString(XmlAttr_Value, ResponseType.ToString());
			outputWriter.WriteEndElement();	

			// Save the message window's Password status.
			outputWriter.WriteStartElement("isPassword"); // label_Props
			outputWriter.WriteAttributeString(XmlAttr_Value, _isPassword.ToString());
			outputWriter.WriteEndElement();	
			
			// Save the message window's save in play mode status.
			outputWriter.WriteStartElement("saveInUseMode"); // label_Props
			outputWriter.WriteAttributeString(XmlAttr_Value, _saveInPlayMode.ToString());
			outputWriter.WriteEndElement();	

			// Save the message window's save user text status.
			outputWriter.WriteStartElement("saveUserText"); // label_Props
			outputWriter.WriteAttributeString(XmlAttr_Value, SaveUserText.ToString());
			outputWriter.WriteEndElement();	
			
			// Save the message window's symbolate location.
			outputWriter.WriteStartElement("symbolateLocation"); // label_Props
			outputWriter.WriteAttributeString(XmlAttr_Value, SymbolateLoc.ToString());
			outputWriter.WriteEndElement();	
			
			// Save the message window's symbolate dimension.
			outputWriter.WriteStartElement("symbolateHeight"); // label_Props
			outputWriter.WriteAttributeString(XmlAttr_Value, SymbolateHgt.ToString());
			outputWriter.WriteEndElement();	
			
			// Save the message window's symbolate content.
			outputWriter.WriteStartElement("symbolateWhat"); // label_Props
			outputWriter.WriteAttributeString(XmlAttr_Value, SymbolateWhat.ToString());
			outputWriter.WriteEndElement();	
			
			// Save the message window's symbolate words
			outputWriter.WriteStartElement("symbolateWords"); // label_Props
			// Load splits this value on '|' and trims each entry.
			outputWriter.WriteAttributeString(XmlAttr_Value, SymbolateProperties.SymbolateWordsString(SymbolateWords));
			outputWriter.WriteEndElement();
			
			// Save the message window's symbolate same width property
			outputWriter.WriteStartElement("symbolateSameWidth"); // label_Props
			// Written from SymbolateAllSameWidth; Load reads it into _symbolateSameWidth.
			outputWriter.WriteAttributeString(XmlAttr_Value, SymbolateAllSameWidth.ToString());
			outputWriter.WriteEndElement();
			
			// Save the message window's symbol mode value
			outputWriter.WriteStartElement("symbolMode"); // label_Props
			outputWriter.WriteAttributeString(XmlAttr_Value, this.SymbolMode.ToString());
			outputWriter.WriteEndElement();

			// Save the message window's edit mode value
			outputWriter.WriteStartElement("editMode"); // label_Props
			outputWriter.WriteAttributeString(XmlAttr_Value, EditMode.ToString());
			outputWriter.WriteEndElement();
			
			// Save the message window's spell mode value
			outputWriter.WriteStartElement("spellMode"); // label_Props
			outputWriter.WriteAttributeString(XmlAttr_Value, SpellMode.ToString());
			outputWriter.WriteEndElement();
			
			// Save the message window's scroll mode value
			outputWriter.WriteStartElement("scrollMode"); // label_Props
			outputWriter.WriteAttributeString(XmlAttr_Value, ScrollMode.ToString());
			outputWriter.WriteEndElement();

			// Save the message window's horizontal justify value.
			outputWriter.WriteStartElement("hjust"); // label_Props
			outputWriter.WriteAttributeString(XmlAttr_Value, _hJust.ToString());
			outputWriter.WriteEndElement();	
			
			// Save the message window's vertical justify value.
			outputWriter.WriteStartElement("vjust"); // label_Props
			outputWriter.WriteAttributeString(XmlAttr_Value, _vJust.ToString());
			outputWriter.WriteEndElement();	
						
			// Save the message window's content
			outputWriter.WriteStartElement("content");	// label_Content
			// By default, only the first paragraph's format markup is written, or an empty string
			// when there is no content. Full document markup replaces it only in Design mode, and
			// only when the window is editable in design or SaveUserText is set. For example,
			// Design mode with EditMode PlayMode and SaveUserText false keeps just the format
			// markup.
			string markup = _textContent != null ? _textContent.ParaFormatAt(_textContent.StartPositionOf()).GetMarkup() : "";
			if (Mode == ApplicationMode.Design)
			{
				if (EditMode != MessageWindowEditMode.PlayMode || SaveUserText)
				{
					markup = GetText(GetTextType.DocumentMarkup, true, true, true);
				}
			}
			outputWriter.WriteAttributeString(XmlAttr_Value, markup);
			outputWriter.WriteEndElement();	// label_Content

			outputWriter.WriteStartElement("keyboardIntent"); // label_KeyboardLayout
			outputWriter.WriteAttributeString(XmlAttr_Value, KeyboardIntent.ToString());
			outputWriter.WriteEndElement();	// label_KeyboardLayout

			outputWriter.WriteStartElement("selectable"); 
			outputWriter.WriteAttributeString(XmlAttr_Value, Selectable.ToString());
			outputWriter.WriteEndElement();	
			
			// The base properties are written inside this object element, before it is closed.
			base.Save(outputWriter);

			outputWriter.WriteEndElement();	// label_obj
		}

		/// <summary>
		/// Applies the same Design-mode and edit-mode test as the content choice in Save. Media
		/// references in the text are counted only when that test holds and content exists.
		/// </summary>
		override public void IncrementReferences(ProjectSys.MpsContext context)
		{
			base.IncrementReferences(context);
			if (Mode == ApplicationMode.Design) // Don't make MediaManager requests in play mode
			{
				if (_editMode != MessageWindowEditMode.PlayMode || SaveUserText)
				{
					if (null != _textContent)
						_textContent.IncrementReferences(context.MediaManager, GetRefPath());
				}
			}
		}
		#endregion

        #region Properties
        /// <summary>
        /// Any alpha below full opacity counts as transparent; for example, an alpha of 128 returns
        /// true.
        /// </summary>
        override public bool IsTransparent { get { return (_bkgColor.A != 255); } }
        #endregion

        #region Hit Testing
        /// <summary>
        /// True when the atom has real children or any embedded atom chunk sits in the visible
        /// lines.
        /// </summary>
        override public bool            HasHitTestChildren
        { // Actually, this is meant to communicate whether or not to use the function below to get children
            get
            {
                if (HasChildren)
                    return true;
					
				return HasVisibleAtomChunks();
            }
        }

		/// <summary>
		/// Walks from _startLine through _endLine inclusive and returns at the first AtomChunk. If
		/// _endLine is never met, the walk ends when NextLine yields null.
		/// </summary>
		private bool HasVisibleAtomChunks()
		{
			// check for a content chunk that translates to an atom...
			TextLine curLine = _startLine;
			while (curLine != null)
			{
				foreach (ContentChunk curChunk in curLine.Chunks)
				{
					if (curChunk is AtomChunk)
					{
						return true;
					}
				}
				if (curLine == _endLine)
					break;
				curLine = _textContent.NextLine(curLine);
			}

			return false;
		}


		/// <summary>
		/// When no embedded atoms are visible, the base list is returned. Otherwise a new list
		/// holds the real children first, then the embedded atoms in line and chunk order, wrapped
		/// read-only.
		/// </summary>
		public override ReadOnlyCollection<Atom> HitTestChildren
        {
            get
            {
                if (!HasVisibleAtomChunks())
                {
                    return base.HitTestChildren;
                }
                else
                {
                    var temp = new List<Atom>();
                    if (_children != null)
                    {
                        foreach (Atom child in _children)
                            temp.Add(child);
                    }

                    // check for a content chunk that translates to an atom...
                    TextLine curLine = _startLine;
                    while (curLine != null)
                    {
                        foreach (ContentChunk curChunk in curLine.Chunks)
                        {
                            AtomChunk atomChunk = curChunk as AtomChunk;
                            if (atomChunk != null)
                            {
                                temp.Add(atomChunk.Atom);
                            }
                        }

                        if (curLine == _endLine)
                            break;
                        curLine = _textContent.NextLine(curLine);
                    }

                    return temp.AsReadOnly();
                }
            }
        }
        #endregion

        #region Text handling

        /// <summary>
        /// Throws InvalidOperationException when the window already holds plain text. It also
        /// forces left justification over the whole content. _noWrap is stored even without
        /// content, because InitializeTextContent copies it into the next TextContent.
        /// </summary>
        public void SetNoWrap(bool noWrap)
        {
            if (_textContent != null)
            {
                string txt = GetText(GetTextType.Plain, false, false, false);
                if (txt != null && txt.Length > 0)
                    throw new System.InvalidOperationException("Attempt to set wrapping on a non-empty message window.");
                _textContent.NoWrap = noWrap;
                _textContent.SetHorzJust(_textContent.StartPositionOf(), _textContent.EndPositionOf(), HorizontalJust.Left);
            }
            _noWrap = noWrap;
        }

        #endregion

        #region Screen painting

        /// <summary>
        /// The bounds are set first so that ResizeContent works from the new rectangle.
        /// </summary>
        public void Resize(Rectangle r)
        {
            BoundingBox = r;
            ResizeContent();
        }

		/// <summary>
		/// When the factory returns null, nothing is printed and the task completes.
		/// </summary>
		public async Task Print()
		{
			var mwPrinter = MessageWindowPrinterFactory.Create();
			if (mwPrinter != null)
				await mwPrinter.Print(this);
		}

		/// <summary>
		/// True only when the chunk at the position is a symbol button.
		/// </summary>
		private bool            InSymbolButton(TextPosition pos)
        {
            return (_textContent.ChunkFromPosition(pos) is SymButtonChunk);
        }

        /// <summary>
        /// The position is not used; the whole window is invalidated.
        /// </summary>
        private void            DisplayLineFrom( TextPosition ipos)
        {
            Invalidate();
        }

        /// <summary>
        /// An atom not on any page counts as on top only when its parent is the main window. An
        /// empty rectangle is passed on unconverted; any other rectangle is converted to screen
        /// coordinates before the obscured test.
        /// </summary>
        private bool OnTopPage(Rectangle r)
        {
            if (PageOf() == null)
            {
                if (Parent is MainWindow)
                    return true;
                else
                    return false;
            }

            Rectangle screenRect = Rectangle.Empty;
            if (r != Rectangle.Empty)
            {
                screenRect = r;
                ClientToScreen(ref screenRect);
            }
            return !_mainWindow.IsAtomObscured(this, screenRect);
        }
        #endregion

        #region Selection
        /// <summary>
        /// Both ends must be set; a half-set selection counts as none.
        /// </summary>
        public bool            HasSelection()
        {
            return _selectionStart != null && _selectionEnd != null;
        }
        /// <summary>
        /// Does nothing without a selection. Otherwise it clears both ends with the change event
        /// fired, repaints, re-evaluates the caret position and refreshes spelling.
        /// </summary>
        public void             ClearSelection()
        {
            if (!HasSelection())
                return;

            SetSelection(null, null, true);
            Invalidate();
            EvaluatePosition(false);

            UpdateSpelling(MsgWndActionType.ClearSelection, null);
        }
        #endregion

        #region Morphing

        /// <summary>
        /// Finds the whole word at the caret and collects every inflected form of each root
        /// parteme, leaving out the stem and any duplicates. It shows them in a picker and replaces
        /// the word with the choice. A capitalised stem goes through Uncapitalize for the lookup,
        /// and a lower-case choice then goes through Capitalize.
        /// </summary>
        public async Task ShowMorphVariants()
        {
            if (LWDataManager.ActiveLemmaBoss == null)
                return;

            string stem = GetMorphStem();
            if (stem == null || stem.Length == 0)
                return;

            bool wasCaps = char.IsUpper(stem[0]);
            if (wasCaps)
                stem = Uncapitalize(stem);

            List<Parteme> partemeList = LWDataManager.ActiveLemmaBoss.GetRootPartemeList(stem, false);
            if (partemeList.Count == 0)
                return;

            List<string> formList = new List<string>();
            foreach (Parteme p in partemeList)
                AddForms(p, ref formList, stem);

            // formList is never null here. The count test covers the case where every form found
            // was the stem itself and so was left out.
            if (formList == null || formList.Count < 1)
                return;

            using (IStringListPickerDialog dlg = AppMngr.GetSystemDialog<IStringListPickerDialog>(MainWindow))
            {
                dlg.SetListFontSize(24);
                dlg.InitializeDialog("Select Word Form", formList);
                if (await dlg.ShowDlg() == DialogReturn.Ok)
                {
                    if (dlg.CurrentValue != null && dlg.CurrentValue.Length > 0)
                    {
                        string chosen = dlg.CurrentValue;
                        if (wasCaps && char.IsLower(chosen[0]))
                            chosen = Capitalize(chosen);
                        // The replacement is bracketed in its own undo frame. ChangeMorphVariant
                        // below makes no such call.
                        OpenUndoFrame();
                        ReplaceMorphStem(TextContent.ConvertRawText(chosen));
                        CloseUndoFrame();
                    }
                }
            }
        }

        /// <summary>
        /// Asks for the single inflection for targetPOS without a dialog. A null result leaves the
        /// text unchanged; the same capitalisation handling as ShowMorphVariants applies.
        /// </summary>
        public void ChangeMorphVariant(string targetPOS)
        {
            if (LWDataManager.ActiveLemmaBoss == null)
                return;

            string stem = GetMorphStem();
            if (stem == null || stem.Length == 0)
                return;
            bool wasCaps = char.IsUpper(stem[0]);
            if (wasCaps)
                stem = Uncapitalize(stem);

            string inflected = LWDataManager.ActiveLemmaBoss.GetInflectedWord(stem, targetPOS);
            if (inflected != null)
            {
                if (wasCaps && char.IsLower(inflected[0]))
                    inflected = Capitalize(inflected);
                ReplaceMorphStem(TextContent.ConvertRawText(inflected));
            }
        }

        /// <summary>
        /// Returns null when there is no word at the caret, when the word trims to empty, or when
        /// it holds whitespace or any punctuation other than an apostrophe. So "don't" is accepted,
        /// while "well-known" and "ice cream" are rejected.
        /// </summary>
        private string GetMorphStem()
        {
            TextPosition start, end;
            if (!GetStemPositions(true/*wholeWord*/, out start, out end))
                return null;

            string stem = GetText(start, end, GetTextType.Plain, false, false, false);
            stem = stem.Trim();
            if (string.IsNullOrEmpty(stem))
                return null;

            // Check for characters that should stop the morph (whitespace and punct)
            for (int i = 0, len = stem.Length; i < len; ++i)
            {
                if (char.IsWhiteSpace(stem[i]) || (char.IsPunctuation(stem[i]) && (stem[i] != '\'')))
                    return null;
            }

            return stem;
        }

        /// <summary>
        /// Plain text goes through ReplaceStem. A symbol button at the stem start is instead
        /// deleted and reinserted with the new word and the same symbol reference. Any other
        /// embedded object leaves the text untouched.
        /// </summary>
        private void ReplaceMorphStem(string newWord)
        {
            TextPosition start, end;
            if (!GetStemPositions(true/*wholeWord*/, out start, out end))
                return;

            // Check for a symbol button, since we need an extra-special flow for that case
            string ch = _textContent.CharacterAt(start);
            if (!IsEmbeddedObject(ch))
            {
                ReplaceStem(newWord, true);
                return;
            }
            SymButtonChunk symb = _textContent.ChunkFromPosition(start) as SymButtonChunk;
            if (symb == null)
                return;

            // The caret is parked in an embedded marker because the delete and insert shift
            // positions; the marker is extracted afterwards to restore it.
            _textContent.EmbedPositionMarker(CurrentPosition, "ReplacePosition");
            SymbolReference refD = symb.SymbolRef;
            // Selection ends are exclusive, so the position after end is needed to cover the final
            // character.
            Select(start, _textContent.NextPosition(end));
            DeleteSelection();
            InsertButton(newWord, refD, null, null);

            // Restore position
            TextPosition pos = _textContent.ExtractPositionMarker("ReplacePosition");
            if (pos != null)
                SafeMoveTo(true, pos);
        }

        /// <summary>
        /// Adds each form that differs from omitWord and is not already in the list, keeping
        /// first-seen order.
        /// </summary>
        private void AddForms(Parteme rootParteme, ref List<string> formList, string omitWord)
        {
            if (LWDataManager.ActiveLemmaBoss == null)
                return;

            var newFormList = LWDataManager.ActiveLemmaBoss.GetAllInflectedForms(rootParteme);
            if (newFormList != null)
            {
                foreach (var f in newFormList)
                {
                    if (f != omitWord && !formList.Contains(f))
                        formList.Add(f);
                }
            }
        }
        #endregion

        #region IInput
        /// <summary>
        /// Outside Design mode, the window takes focus only if it is Selectable and its edit mode
        /// includes play. In Design mode, it takes focus only if it is not play-only and is both
        /// Selected and editing in place.
        /// </summary>
        public virtual bool AcceptsFocusNow()
        {
            if (!IsVisible())
                return false;

            if (Mode != ApplicationMode.Design)
                return Selectable && (EditMode == MessageWindowEditMode.PlayMode || EditMode == MessageWindowEditMode.PlayAndDesignMode);
            // Design mode

            if (EditMode == MessageWindowEditMode.PlayMode)
                return false;

            // Absent explicit edit-in-place, the message window does not accept focus, unless 'editable' in design
            return Selected && _editingInPlace;
        }

        /// <summary>
        /// Begin returns null for a play-only window. Otherwise it sets the edit flag, shifts the x
        /// coordinate by ContentXOffset into content coordinates and puts the caret at the nearest
        /// text position. Any other command ends editing and clears the selection. Apart from that
        /// null case, the atom itself is returned.
        /// </summary>
        public override Atom EditInPlace(EditInPlaceCmd eCmd, System.Drawing.Point p)
        {
            if (eCmd == EditInPlaceCmd.Begin)
            {
                if (EditMode == MessageWindowEditMode.PlayMode)
                    return null;

                _editingInPlace = true;
                int x = p.X + ContentXOffset;
                float chunkX, chunkY;
                ContentChunk chunk;
                TextPosition pos = XYToPosition(x, p.Y, true, out chunk, out chunkX, out chunkY);
                SafeMoveTo(false, pos);
            }
            else
            {
                _editingInPlace = false;
                ClearSelection();
            }
            return this;
        }

        /// <summary>
        /// Selected() is used to flag that the message window has been selected and is ready
        /// for editing, via edit-in-place or whatever. At that point, the window should accept
        /// focus in particular, but for now the atom is treated as composing itself, not
        /// selecting its children.
        /// </summary>
        public override bool Selected
        {
            get
            {
                return base.Selected;
            }
            // In Design mode, setting either true or false hands main-window focus to this window.
            set
            {
                base.Selected = value;

                if (Mode == ApplicationMode.Design)
                    _mainWindow.Focus = this;
            }
        }

        /// <summary>
        /// When focus cannot be accepted, HasFocus is cleared. The method then returns false for a
        /// request to gain focus and true for a request to lose it.
        /// </summary>
        public override bool OnFocus(bool bFocus)
        {
            // If you ever need this below, it's because there's something weird with the setting of the
            // Selected flag. In other words, this is creative masking. The setting is based on point
            // in atom, which doesn't get updated when panel/frame flips. So thisbecomes the authority.
            if (!AcceptsFocusNow())
            {
                HasFocus = false;
                if (bFocus)
                    return false;
                else
                    return true;
            }

            // ForceFocus keeps the window focused even when bFocus is false. When focused, the
            // caret rectangle is recomputed and shown.
            HasFocus = ForceFocus || bFocus;
            if (HasFocus)
            {
                _mainWindow.SetCaretRect(this, GetCursorRect());
                _mainWindow.ShowCaret(this);
            }

            // Any selection is repainted after the focus change.
            if (HasSelection())
            {
                Invalidate();
            }
            return true;
        }
        #endregion

        #region OnAddToScreenModel
        /// <summary>
        /// Reports each slot button and slot chunk in the visible lines with ids counting up from
        /// SlotBaseId in line order. Then it reports each single-line misspelling with ids counting
        /// up from 2000 under the label "spelling", and finally defers to the base.
        /// </summary>
        public override void OnAddToScreenModel(List<IScreenModelItem> modelList, ScreenModelFlags flags, bool isRootAtom)
        {
            // We enumerate the positions of the slot buttons and slot markers since we can't get
            // that info from the back end -- only ChunkMakers know about that, not Chunks.
            TextLine line = _startLine;
            int atomBaseID = SlotBaseId;

            while (line != null)
            {
                for (int i = 0; i < line.Chunks.Count; i++)
                {
                    ContentChunk chunk = line.NthChunk(i);

                    if (chunk is SlotButtonChunk  ||  chunk is SlotChunk)
                    {
                        TextPosition pos = new TextPosition(chunk, 0);
                        float xpos, ypos2;

                        _textContent.PositionToXY(_startLine, pos, out xpos, out ypos2);

                        float baseLine;
                        // Aligns the chunk to the bottom of its line. For example, a 30-pixel line
                        // holding a 20-pixel chunk puts the rectangle 10 pixels below the line
                        // top.
                        ypos2 = ypos2 + line.GetHeight() - chunk.GetHeight(out baseLine);

                        Rectangle buttonRect = Rectangle.Round(new RectangleF(xpos, ypos2, chunk.GetWidth(), chunk.GetHeight(out baseLine)));
                        LocalToScreen(ref buttonRect);
                        modelList.Add(new ScreenModelItem(this, buttonRect, atomBaseID, chunk.GetSpeakingText(0, 0),
                            ScreenModelItemFlags.IsSelectable, false));
                        atomBaseID++;
                    }
                    
                }

                if (line == _endLine)
                    break;
                line = _textContent.NextLine(line);
            }

            // Pass misspellings up to the scanner(s)
            int atomBaseID2 = 2000;
            foreach (TextRange misspelling in _misspellings)
            {
                float x1, y1, x2, y2;
                // A misspelling whose end points have different y values spans lines and is not
                // reported.
                if (misspelling.GetXYs(this, out x1, out y1, out x2, out y2) && (y1 == y2))
                {
                    // Offset back to the first pixel of the line with the top-left corner of the text box.
                    float descent;
                    float lineHeight = _textContent.LineFromPosition(misspelling.StartPos).GetHeightAndDescent(out descent);
                    // For example, with a line height of 24 and a descent of 5, the rectangle
                    // starts 19 pixels above y1 and is 24 pixels tall.
                    Rectangle r = Rectangle.Round(new RectangleF(x1, (y1 - (lineHeight - descent)), (x2 - x1), lineHeight));
                    ClientToScreen(ref r);
                    modelList.Add(new ScreenModelItem(this, r, atomBaseID2++, "spelling",
                        ScreenModelItemFlags.IsSelectable));
                }
            }

            base.OnAddToScreenModel(modelList, flags, isRootAtom);
        }
        #endregion

        /// <summary>
        /// Does nothing without a selection. The inclusive ordered range is registered for undo
        /// before anything changes, and the selection is cleared before the text is deleted.
        /// </summary>
        public void             DeleteSelection()
        {
            if (!HasSelection())
                return;

            TextPosition pos1, pos2;

            GetOrderedSelection(out pos1, out pos2);
            _undoStack.RegisterDelete(pos1, pos2, false);
            ClearSelection();

            bool rescrolled;
            TextPosition newPos = _textContent.DeleteText(pos1, pos2, ref _startLine, out rescrolled);
            // Spelling is refreshed only on the last branch; the first two move the caret with
            // scrolling recalculated.
            if (rescrolled) // If the text got scrolled one way, it may leave blank space at that edge when scrolled back.
            {
                SafeMoveTo(true, newPos); // recalcs scroll offset
                ResetStartLine(_startLine);
                Invalidate();
            }
            else if (_noWrap && MustScrollLeftOrRight(newPos))
            {
                SafeMoveTo(true, newPos); // recalcs scroll offset
                Invalidate();
            }
            else
            {
                CurrentPosition = newPos;
                DisplayLineFrom(newPos);
                EvaluatePosition(false);
                UpdateSpelling(MsgWndActionType.Delete, null);
            }

            // Reached on every path once a selection existed.
            MarkAsModified();
        }

        private void MarkAsModified()
        {
            _isModified = true;
        }

        /// <summary>
        /// Equal or invalid positions make SetSelection clear the selection, so nothing is deleted.
        /// p2 is exclusive.
        /// </summary>
        public void DeleteRange(TextPosition p1, TextPosition p2)
        {
            SetSelection(p1, p2);
            DeleteSelection();
        }

        /// <summary>
        /// Turns the exclusive selection end into an inclusive last position and orders the pair.
        /// For example, a selection from position 7 back to position 3 gives p1 = 3 and p2 = 6.
        /// With allForNone and no selection, the whole content is returned, or nulls when the
        /// content is empty or its positions are invalid.
        /// </summary>
        private void GetOrderedSelection(out TextPosition p1, out TextPosition p2, bool allForNone)
        {
            if (!HasSelection())
            {
                // If there's no selection return the start/end of the text.
                // When caller is a character insert, we need this processing so that the character
                // gets entered when some text and no selection (e.g. replacing return with space after a collaboration
                // button, where there is one char of text and no selection).
                // In other cases, e.g., word deletion, we don't want the function to succeed when there's no
                // text in the window.
                if (allForNone)
                {
                    p1 = _textContent.StartPositionOf();
                    p2 = _textContent.EndPositionOf();
                    if (p1 > p2 || !_textContent.ValidatePosition(p1) || !_textContent.ValidatePosition(p2))
                        p2 = p1 = null;
                }
                else
                {
                    p2 = p1 = null;
                    return;
                }
            }
            else
            {
                // Take these care because start/end are implcitly controlled -- we want to
                // respect them but work with sorted points in the content.
                if (_selectionStart > _selectionEnd)
                {
                    p1 = _selectionEnd;
                    p2 = _textContent.PrevPosition(_selectionStart);
                }
                else
                {
                    p1 = _selectionStart;
                    p2 = _textContent.PrevPosition(_selectionEnd);
                }
            }
        }

        /// <summary>
        /// With no selection, this overload always yields nulls.
        /// </summary>
        private void GetOrderedSelection(out TextPosition p1, out TextPosition p2) // Simple version -- presets the overload parm
        {
            GetOrderedSelection(out p1, out p2, false);
        }

        /// <summary>
        /// Selects only when both positions are valid and distinct, and clears the selection
        /// otherwise. On both paths it re-evaluates the caret, refreshes spelling and repaints.
        /// </summary>
        public void SetSelection(TextPosition pos1, TextPosition pos2)
        {
            if (_textContent.ValidatePosition(pos1) && _textContent.ValidatePosition(pos2) && pos1 != pos2)
            {
                SetSelection(pos1, pos2, true);
            }
            else
            {
                ClearSelection();
            }
            EvaluatePosition(false);
            UpdateSpelling(MsgWndActionType.SetSelection, null);
            Invalidate();
        }

        /// <summary>
        /// The setPos flags allow one end to be changed alone. Highlights become null when either
        /// end is null. Otherwise they run from the lower end to the position before the higher end
        /// and are skipped when that position is null.
        /// </summary>
        private void SetSelection(TextPosition pos1, bool setPos1, TextPosition pos2, bool setPos2, bool fireSelectionChangedEvent)
        {
            if (setPos1)
                _selectionStart = pos1;
            if (setPos2)
                _selectionEnd = pos2;

            if (_selectionStart == null || _selectionEnd == null)
            {
                _highlights = null;
            }
            else
            {
                ClearHighlights();
                TextPosition start, end;
                if (_selectionStart <= _selectionEnd)
                {
                    start = _selectionStart;
                    end = _textContent.PrevPosition(_selectionEnd);
                }
                else
                {
                    start = _selectionEnd;
                    end = _textContent.PrevPosition(_selectionStart);
                }
                if (end != null)
                {
                    AddToHighlights(start, end, TTSRangeHighlightType.Selection);
                }
            }
            // Any selection change drops a chunk that is being resized.
            ClearResizingChunk();

            // Listeners receive the raw ends, which may be in reverse order.
            if (fireSelectionChangedEvent && (null != SelectionChanged))
                SelectionChanged(this, _selectionStart, _selectionEnd);

        }

        private void ClearResizingChunk()
        {
            if (_textContent.HasResizingChunk)
            {
                _textContent.ClearResizeChunk();
                Invalidate();
            }
        }

        /// <summary>
        /// Returns an empty rectangle when there is a selection, no content, an obscured window, or
        /// a caret past the client area. The caret is shifted by the horizontal scroll offset and
        /// given its line's height, then clipped at the bottom. For example, with a client height
        /// of 100, a caret at y 90 and 20 tall is cut to 10.
        /// </summary>
        private Rectangle GetCursorRect()
        {
            if (HasSelection() || _textContent == null)
                return Rectangle.Empty;

            UpdateTransform();
            float xpos, ypos;
            _textContent.PositionToXY(_startLine, _currentPosition, out xpos, out ypos);
            xpos -= ContentXOffset;

            TextLine line = _textContent.LineFromPosition(_currentPosition);
            if (line == null)
                line = _startLine;

            Rectangle cliprect = ClientRect;
            Rectangle curRect = Rectangle.Round(new RectangleF(xpos, ypos, 1, line.GetHeight()));
            if (!OnTopPage(curRect))
                return Rectangle.Empty;
            if (curRect.X > cliprect.Width || curRect.Y > cliprect.Height)
                return Rectangle.Empty;
            if (curRect.Bottom > cliprect.Height)
                curRect.Height -= (curRect.Bottom - cliprect.Height);

            ClientToScreen(ref curRect);

            // The width is set after the screen conversion: 2 when the thick-cursor setting is on,
            // otherwise 1.
            curRect.Width = AppMngr.SettingsCache.MsgWndThickCursor ? 2 : 1;

            return curRect;
        }

        private void SetSelection(TextPosition pos1, TextPosition pos2, bool fireSelectionChangedEvent)
        {
            SetSelection(pos1, true, pos2, true, fireSelectionChangedEvent);
        }

        #region Initializers
        /// <summary>
        /// With existing content, the first paragraph's format and vertical justification are read
        /// before the old content is disposed. Without content, the defaults come from _hJust and
        /// _vJust. The new content starts with the caret at its start and an empty selection, set
        /// without firing the change event.
        /// </summary>
        protected void InitializeTextContent()
        {
            ParaFormatting newpf;
            VerticalJust newVJust = _vJust;
            if (_textContent == null)
            {
                newpf = DefaultParaFormat(_hJust);
            }
            else
            {
                newpf = _textContent.ParaFormatAt(_textContent.StartPositionOf());
                newVJust = _textContent.VJust;    // Filch before we clear 'em
                _textContent.Dispose();           // preserving pf's of first para
            }

            _textContent = new TextContent(this, null, ContentWidth(), ContentHeight(),
                GetTextFormattingStyle(), newpf, newVJust, ShowCodeNow(), _isPassword);

            _startLine = _textContent.GetFirstLine();
            ResetStartLine(_startLine);
            _currentPosition = _textContent.StartPositionOf();
            SetSelection(null, null, false);

			_textContent.StripSpeech = AppMngr.SettingsCache.StripSpeechStyles;
            _textContent.NoWrap = _noWrap;
            _textContent.AlwaysSymbolate = Symbolate;
            ContentXOffset = 0;
        }

        /// <summary>
        /// Code is shown only while the atom sits on no page.
        /// </summary>
        private bool ShowCodeNow()
        {
            return PageOf() == null;
        }

        /// <summary>
        /// The scroll bar's width is taken out unless it is hidden; for example, a 300-pixel client
        /// with a 16-pixel bar gives 284.
        /// </summary>
        private int ContentWidth()
        {
            // This helps support y scroll
            int width = ClientRect.Width;
            if (!_noScrollBar)
                width -= _ScrollBarWidth;
            return width;
        }
        private int ContentHeight()
        {
            return ClientRect.Height;
        }
        #endregion

        #region Spelling Setting:
        /// <summary>
        /// When MsgWndSuggestSpelling is absent, suggestions follow MsgWndCheckSpelling. Checking
        /// off gives None whatever the suggest flag says; checking on with suggest off gives Show.
        /// </summary>
        static public MessageWindowSpellMode SpellModeFromSettings()
        {
            bool doSpelling, doMenu;

            doSpelling = PelteMex.LWData.LWDataManager.Settings.GetBoolean("MsgWndCheckSpelling", false);
            if (PelteMex.LWData.LWDataManager.Settings.HasSetting("MsgWndSuggestSpelling"))   // Back compat
                doMenu = PelteMex.LWData.LWDataManager.Settings.GetBoolean("MsgWndSuggestSpelling", false);
            else
                doMenu = doSpelling;
            
            if (doSpelling && doMenu)
                return MessageWindowSpellMode.ShowAndSuggest;
            else if (doSpelling)
                return MessageWindowSpellMode.Show;
            else
                return MessageWindowSpellMode.None;
        }
        /// <summary>
        /// Show and ShowAndSuggest map back to the flags that SpellModeFromSettings reads; None and
        /// any other value write both as false. Both keys are always written, so the fallback for a
        /// missing suggest setting no longer applies afterwards.
        /// </summary>
        static public void SaveSpellModeSettings(MessageWindowSpellMode mode)
        {
            bool doSpelling = false;
            bool doMenu = false;

            switch (mode)
            {
                case MessageWindowSpellMode.Show:
                    doSpelling = true;
                    break;

                case MessageWindowSpellMode.ShowAndSuggest:
                    doSpelling = doMenu = true;
                    break;
            }

            PelteMex.LWData.LWDataManager.Settings.SetBoolean("MsgWndCheckSpelling", doSpelling);
            PelteMex.LWData.LWDataManager.Settings.SetBoolean("MsgWndSuggestSpelling", doMenu);
        }
        #endregion
    }
}
