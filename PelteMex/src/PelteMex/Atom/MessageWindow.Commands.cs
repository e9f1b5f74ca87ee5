using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Common.Base;
using Common.Base.DataTypes;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using ProjectSys;
using PelteMex.Themes;
using PelteMex.Rubicon.Input;
using PelteMex.AppManager;
using AtlasCore.Refactor.RubiconRefactorInterfaces;

namespace PelteMex.Atom
{
	/// <summary>
	/// A window to show a message. A message can include text, images, and expressions. 
	/// The expressions can be static or dynamic, depending on the coupling of a variable 
	///  to its ultimate referenced object.
	/// </summary>
	public partial class MessageWindow : AtomOpen, IThemeable, IAtomSymbolatable, IWeakMessageHandler<UserSettingsChangedMessage>,
		IOnScreenKeyboardInput
	{
		#region Public Methods 
		/// <summary>
		/// Handles inserting a speech effect.
		/// </summary>
		public void InsertSpeechEffect(string effect)
		{
			_mainWindow.InsertMsgWndText(SpeechEffectChunk.EncodeMarkup(effect), "");
		}

		public async Task AskAndInsertSpeechEffect()
		{
			if (!DoInteractiveCommAction())
				return;

			var speechEffect = await GetSpeechEffect(_mainWindow);
			if (speechEffect != null)
				InsertSpeechEffect(speechEffect);
		}

		public static async Task<string> GetSpeechEffect(MainWindow mainWnd)
		{
			var effectValues = new List<string>();
			// Offered choices are the SpeechEffect enum names, and null is returned on cancel.
			foreach (var effect in Enum.GetNames(typeof(SpeechEffect)))
				effectValues.Add(effect);

			using (var slp = mainWnd.AppMngr.GetSystemDialog<IStringListPickerDialog>(mainWnd))
			{
				slp.InitializeDialog("Select Speech Effect", effectValues);
				return await slp.ShowDlg() == DialogReturn.Ok ? slp.CurrentValue : null;
			}
		}

		public async Task AskAndInsertPause()
		{
			if (!DoInteractiveCommAction())
				return;

			using (var np = AppMngr.GetSystemDialog<ISliderNumberPicker>(_mainWindow))
			{
				// The slider spans 0–10000 ms, labelled "0" to "10" seconds.
				np.InitializeDialog("Select Pause Time",
					"0", "10",
					0, 10000,
					SlotBaseId, MAX_DROP_IMAGE_SIZE, MAX_DROP_IMAGE_SIZE,
					PauseValueCallback);
				if (await np.ShowDlg() == DialogReturn.Ok)
					InsertPause(np.IntResult);
			}
		}

		private string PauseValueCallback(int val)
		{
			// The slider value is in milliseconds. For example, 1500 gives "1.5 seconds".
			var	seconds = (double)val / 1000;
			return $"{seconds:0.0} seconds";
		}

		public void InsertSpeechStyle(SpeechStyle style)
		{
			if (!HasSelection())
				return;

			// An empty style becomes null, so no opening marker is inserted. Only the restoring
			// marker after the selection is added.
			if (!style.AnyStyles())
				style = null;

			//These have to be accurate across this whole function since we extract them twice
			TextPosition p1, p2;
			GetOrderedSelection(out p1, out p2);

			// The selection is cleared first so the style markers below are inserted at the caret
			// rather than acting on the selected range.
			SetSelection(null, null, true);
			if (p1 != null)
			{
				_mainWindow.PreMsgWndInsert(this, null);

				//We're going to break this into two pieces of this style:
				// the end of the selection and what precedes it.
				//Generate the end-of-selection style marker before changing the selection, 
				//unless the implied style is the same as the following style.

				_textContent.PositionToParaOffset(p1, out Paragraph firstPara, out int firstOffset);
				_textContent.PositionToParaOffset(p2, out Paragraph secondPara, out int secondOffset);

				//keep track of the previous style - we need to retain it
				_undoStack.RegisterSpeechStyle(p1, p2, style);
				_textContent.SetSpeechStyle(p1, p2, style);
				// SetSpeechStyle splits the text into new chunks, so p1 and p2 are rebuilt from
				// the paragraph/offset pairs saved above. The old positions would point into
				// chunks that were replaced.
				p1 = TextContent.ParaOffsetToPosition(firstPara, firstOffset); //can't reuse these,
				p2 = TextContent.ParaOffsetToPosition(secondPara, secondOffset);//because these are new chunks
				TextPosition p3 = _textContent.NextPosition(p2);

				//Suppress auto-spoken effects.
				_suspendAuto = true;

				//Put a temp pointer at the end of the speech styled stuff
				_textContent.EmbedPositionMarker(p3, "InsertSpeechStyle");

				// p3 is null when the selection runs to the end of the text. Then there is no
				// following text whose style needs restoring.
				if (p3 != null)
				{
					var p2Chunk = _textContent.ChunkFromPosition(p2);
					var p3Chunk = _textContent.ChunkFromPosition(p3);
					// Re-emit the following chunk's style after the selection only when it differs
					// from the style now at p2. This keeps the new style confined to the selection
					// without adding a redundant marker.
					if (p2Chunk != null && p3Chunk != null &&
						p3Chunk.TheSpeechStyle != null && p2Chunk.TheSpeechStyle != p3Chunk.TheSpeechStyle)
					{
						//Insert the pre-existing style at the end of the selection
						SafeMoveTo(false, p3);
						DoInsertText(SpeechStyleChunk.EncodeMarkup(p3Chunk.TheSpeechStyle), false);
					}
				}

				//We inserted after p3 in case the insertion point is the end of the chunk;
				//we don't want to put the new style in the middle of a chunk.
				//Also, we're on the same text chunk.
				SafeMoveTo(false, p1); //Put us at the start of the new text
				if (style != null)
					DoInsertText(SpeechStyleChunk.EncodeMarkup(style), false); //will need this for redo, undo, etc.
				_mainWindow.PostMsgWndInsert(this, false, true);

				//get rid of the temp link and go back to the beginning of the text.
				p3 = _textContent.ExtractPositionMarker("InsertSpeechStyle");
				SafeMoveTo(false, p3);
				_suspendAuto = false;
			}
		}

		public async Task AskAndInsertSpeechStyle()
		{
			if (!DoInteractiveCommAction())
				return;
			if (!HasSelection())
				return;

			using (var sse = AppMngr.GetSystemDialog<ISpeechStyleEditor>(_mainWindow))
			{
				if (sse == null)
					return;
				sse.InitializeDialog(null);

				if (await sse.ShowDlg() == DialogReturn.Ok)
					InsertSpeechStyle(sse.CurrentStyle);
			}
		}

		public void InsertSoundFile(string soundRef)
		{
			if (string.IsNullOrEmpty(soundRef))
				return;

			_mainWindow.InsertMsgWndText(SoundChunk.EncodeMarkup(soundRef), "");
		}

		public async Task InsertSoundFile()
		{
			if (_mainWindow.MediaManager == null)
				return;

			// Select a sound file
			string fileName = await AppMngr.AppUI.QueryFile(FilePickerOperation.OpenFile, "Select File",
				AppMngr.AppUI.AppStrings[(int) AppStringsCommonItem.LabelSound],
				new[] { FileExtensionManager.GetFileInfo(FileType.Sound) });

			if (string.IsNullOrEmpty(fileName))
				return;

			// Embed it
			InsertSoundFile(_mainWindow.MediaManager.CreateEmbeddedLink(fileName,
				null, EmbeddingLinkCreateOptions.None));
		}

		public void InsertKeyboardKey()
		{
			_mainWindow.InsertMsgWndText(KeyChunk.EncodeMarkup(), "");
		}

		public static KeyModifierMapping GetKeyModMap(List<KeyModifierMapping> modKeys, ModifierKeys mk)
		{
			// The first mapping whose modifiers match exactly wins. Null is returned when none
			// match.
			foreach (var kmm in modKeys)
			{
				if (kmm.ModKeys == mk)
					return kmm;
			}
			return null;
		}

		public void InsertKey(List<KeyModifierMapping> modKeys)
		{
			var mk = _mainWindow.KeyboardManager.ModifierKeyState();
			var kmm = GetKeyModMap(modKeys, mk);
			// Nothing is inserted when there is no mapping for the held modifiers or it has no
			// keys.
			if (kmm != null && kmm.Keys != null && kmm.Keys.Length > 0)
			{
				_mainWindow.InsertMsgWndKey(kmm.Keys);
				_mainWindow.KeyboardManager.AfterKeyInsert();
			}
		}

		private bool ReallyInDesignMode()
		{
			//need to check for Windows dialogs so metadata behaves as expected
			return Mode == ApplicationMode.Design || (this.MainWindow.MainWindowHost.DialogMode == MainWindowDialogRetrievalMode.Windows);
		}


		private bool DoInteractiveWritingSupportAction()
		{
			return ReallyInDesignMode();
		}

		private bool DoInteractiveCommAction()
		{
			return ReallyInDesignMode();
		}

		private bool DoInteractiveSlotAction()
		{
			return false;
		}

		public async Task InsertVariable()
		{
			if (!DoInteractiveCommAction())
				return;
			string script = null;

			using (var iep = AppMngr.GetSystemDialog<IExpressionPicker>(_mainWindow))
			{
				if (await iep.ShowDlg() != DialogReturn.Ok)
					return;
				script = iep.Script;
			}

			_mainWindow.PreMsgWndInsert(this, "");
			InsertText(CodeChunk.EncodeMarkup(script));
			_mainWindow.PostMsgWndInsert(this, true, true);

			//speak the code string as compiled as it's entered if speakonentry is on
			if (SpeakOnEntry && Autoprocessing)
			{
				// This walks back from the caret toward the start to find the code chunk just
				// inserted, and speaks its code only once.
				var pos = CurrentPosition;
				if ((pos = _textContent.PrevPosition(pos)) != null)
					for (; pos > _textContent.StartPositionOf(); pos = _textContent.PrevPosition(pos))
					{
						if (_textContent.ChunkFromPosition(pos) is CodeChunk c)
						{
							EntrySpeakText(c.Code);
							break;
						}
					}
			}
		}


		public void InsertCode(string code)
		{
			_mainWindow.PreMsgWndInsert(this, "");
			InsertText(CodeChunk.EncodeMarkup(code));
			_mainWindow.PostMsgWndInsert(this, true, true);
		}

		public void IncreaseSelectedFontSize()
		{
			// Both font-size steps are wrapped in a single undo frame, so one undo reverts the
			// whole change.
			OpenUndoFrame();
			ChangeSelectedFontSize(1f);
			CloseUndoFrame();
		}

		public void DecreaseSelectedFontSize()
		{
			OpenUndoFrame();
			ChangeSelectedFontSize(-1f);
			CloseUndoFrame();
		}

		public void ChangeSelectedFontSize(float amount)
		{
			ChangeSelectedTextFormatting(TextFormatChange.ChangeSize, null, amount, AtomFontStyle.Normal, Color.White);
		}

		public void SetSelectedFontSize(float sz)
		{
			ChangeSelectedTextFormatting(TextFormatChange.SetSize, null, sz, AtomFontStyle.Normal, Color.White);
		}

		public void AddSelectedFontStyle(AtomFontStyle style)
		{
			ChangeSelectedTextFormatting(TextFormatChange.AddStyle, null, 0.0f, style, Color.White);
		}

		public void RemoveSelectedFontStyle(AtomFontStyle style)
		{
			ChangeSelectedTextFormatting(TextFormatChange.RemoveStyle, null, 0.0f, style, Color.White);
		}

		public void SetSelectedFontFace(string face)
		{
			ChangeSelectedTextFormatting(TextFormatChange.SetFace, face, 0.0f, AtomFontStyle.Normal, Color.White);
		}

		public void SetSelectedTextColor(Color clr)
		{
			ChangeSelectedTextFormatting(TextFormatChange.SetColor, null, 0.0f, AtomFontStyle.Normal, clr);
		}

		public void SetSelectedTextBkgColor(Color clr)
		{
			ChangeSelectedTextFormatting(TextFormatChange.SetBackgroundColor, null, 0.0f, AtomFontStyle.Normal, clr);
		}

		public void ChangeSelectedTextFormatting(TextFormatChange changeType, string face, float sz, 
			AtomFontStyle style, Color clr)
		{
			TextPosition start = null, end = null;
			GetOrderedSelection(out start, out end, true /* keep the selection */);
			if (start == null)
				return;

			if (!ValidateTextFormatChange(start, end, changeType, face, sz, style, clr))
				return;

			//now, no matter how complicated the selection, we know that the paragraph has changed
			//and we need to act accordingly. We can't use the prior selection text after this.
			_undoStack.RegisterChangeTextFormat(start, end);
			Paragraph selPara1 = null, selPara2 = null, curPara = null;
			int selOffset1 = 0, selOffset2 = 0, curOffset = 0;
			//We can't do the positiontoparaoffset routines after we call change font stuff 'cause it 
			//trims memos!!!
			//determine the paragraph/offset for the cursor also so we can reset it when we're done
			_textContent.PositionToParaOffset(CurrentPosition, out curPara, out curOffset);
			//Now determine the paragraph/offset for the selection
			if (HasSelection())
			{
				_textContent.PositionToParaOffset(_selectionStart, out selPara1, out selOffset1);
				_textContent.PositionToParaOffset(_selectionEnd, out selPara2, out selOffset2);
			}
			//Recalculate lines before making position visible, so that the position locations
			//are recalculated to reflect the formatting changes.
			//Especially important when scrolling to font with smaller line height.
			_textContent.ChangeTextFormatting(start, end, changeType, face, sz, style, clr);

			// The cursor is restored before MakePositionVisible, so scrolling uses the
			// recalculated line layout.
			CurrentPosition = TextContent.ParaOffsetToPosition(curPara, curOffset);
			_startLine = MakePositionVisible(_startLine, CurrentPosition);
			ResetStartLine(_startLine);


			//now reset the selection and cursor from the paragraph/offset info we generated
			if (HasSelection())
				SetSelection(TextContent.ParaOffsetToPosition(selPara1, selOffset1),
					TextContent.ParaOffsetToPosition(selPara2, selOffset2), true);
			
			Invalidate();

			MarkAsModified();

		}

		/// <summary>
		/// This only checks ChangeSize. It walks every position from p1 to p2 inclusive and rejects
		/// the whole change if any one would leave [_minFontSize, _maxFontSize]. For example, a
		/// 12pt character with sz = 1 tests 13; if the maximum were 12, no character changes.
		/// </summary>
		private bool ValidateTextFormatChange(TextPosition p1, TextPosition p2, TextFormatChange changeType, string face,
			float sz, AtomFontStyle style, Color clr)
		{
			if ((changeType & TextFormatChange.ChangeSize) != 0)
			{
				if (p1 != null)
				{
					while (p1 != null && p1 <= p2)
					{
						float testSz = (_textContent.TextFormatAt(p1).FontDescr.PtSize) + sz;
						if (testSz < _minFontSize || testSz > _maxFontSize)
							return false;
						p1 = _textContent.NextPosition(p1);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Insert a tab into the message window.
		/// The tab replaces a tab character in the text stream.
		/// </summary>
		public void InsertTab()
		{
			//make it a single undo
			OpenUndoFrame();
			// The stem is spoken before the tab is inserted. Speech is suppressed during the
			// insertion so the tab markup itself is not spoken.
			EntrySpeakStem();
			SuppressSpeech = true;
			InsertText(TabChunk.EncodeMarkup());
			SuppressSpeech = false;
			CloseUndoFrame();
		}


		private void EntrySpeakStem()
		{
			if (!SpeakOnEntry || SuppressSpeech || !Autoprocessing || ReallyInDesignMode())
				return;

			string stem = GetStem(false);
			if (stem != null && stem.Length > 0)
				this.MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, stem, false);
		}


		/// <summary>
		/// Called after a successful variable link or function definition
		/// </summary>
		/// <param name="text"></param>
		public void EntrySpeakText(string text)
		{
			if (text == null || text.Length == 0 || !SpeakOnEntry || SuppressSpeech || !Autoprocessing ||
				ReallyInDesignMode())
				return;

			this.MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, text, false);
		}


		public void EntrySpeakStemPlusText(string newText)
		{
			if (newText == null || !SpeakOnEntry || SuppressSpeech || !Autoprocessing || ReallyInDesignMode())
				return;

			string stem = GetStem(false);
			// With no stem, only the new text is considered.
			if (stem == null)
				stem = newText;
			else
				stem += newText;
			if (stem == null || stem.Length == 0)
				return;

			// Trailing word characters are trimmed so that only completed words are spoken. For
			// example, "hello wor" speaks "hello ". If the whole string is word characters,
			// nothing is spoken.
			int i = stem.Length - 1;
			for (; i >= 0 && LWDataManager.IsWordCharacter(stem[i]); i--) ;
			if (i < 0)
				return;
			this.MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, stem.Substring(0, i + 1), 
				false);
		}

		/// <summary>
		/// Prompt for a new slot's name and filler value, insert it, and speak it.
		/// </summary>
		public static string GetNewSlotValue(MainWindow mainWindow, string slotName, string slotValue,
			out SymbolReference symbolRef)
		{
			symbolRef = null;
			return null;
		}


		public void InsertNewSlot()
		{
			if (!DoInteractiveSlotAction())
				return;

			string slotName = GetSlotName(); //programmatically get new name
			if (slotName == null)
				return;

			SymbolReference symRef;
			string slotValue = GetNewSlotValue(_mainWindow, slotName, null, out symRef);
			if (slotValue == null)
				return;

			_mainWindow.PreMsgWndInsert(this, slotValue);
			InsertSlotAndSymbol(slotName, slotValue, symRef);
			_mainWindow.PostMsgWndInsert(this, true, false);
		}

		public void InsertNewTextSlot()
		{	// Give the UI a chance to pick a slot name and value.
			string slotName = GetSlotName(); //programmatically get new name
			if (slotName == null)
				return;

			SymbolReference symRef;
			string slotValue = GetNewSlotValue(_mainWindow, slotName, null, out symRef);
			if (slotValue == null)
				return;

			_mainWindow.PreMsgWndInsert(this, slotValue);
			InsertSlotAndSymbol(slotName, slotValue, null);
			_mainWindow.PostMsgWndInsert(this, true, false);

		}


		private void InsertSlotAndSymbol(string slotName, string filler, SymbolReference symbolRef)
		{
			if (symbolRef == null || !_mainWindow.DoSymbolButtonTextInsertion(true, ""))
			{
				InsertSlot(slotName, filler);
				return;
			}
			//set the symbol properties to get the desired result
			InsertSlotButton(slotName, filler, symbolRef);
		}

		public string GetSlotName()
		{
			return null;
		}

		/// <summary>
		/// Turn selected text into a slot button.
		/// </summary>
		public void MakeSlotFromSelection()
		{
		}

		#region Clipboard functions

		/// <summary>
		/// Helper method to copy the selected text/toolbars to the clipboard.
		/// </summary>
		public void CopyToClipboard()
		{
			if (!HasSelection())
				return;

			TextPosition p1, p2;
			GetOrderedSelection(out p1, out p2);

			// Plain text goes to the system clipboard. The full markup is kept only in
			// _clipboardMarkup for pasting within this window.
			_lastSystemClipboard = _textContent.GetText(p1, p2); // For the sake of other applications, of course.
			// Fake out the clipboard if we got an empty string.
			if (string.IsNullOrEmpty(_lastSystemClipboard))
				_lastSystemClipboard = " ";
			// Markup is captured from the same ordered range as the plain text, so the two
			// describe the same selection.
			_clipboardMarkup = _textContent.GetText(p1, p2, GetTextType.DocumentMarkup, true, true, true);

			Clipboard.SetText(_lastSystemClipboard, TextDataFormat.UnicodeText);
		}

		/// <summary>
		/// Helper method to cut the selected text/toolbars to the clipboard.
		/// </summary>
		public void CutToClipboard()
		{
			if (!HasSelection())
				return;

			// Copy happens before the delete so the clipboard holds the text that is removed.
			CopyToClipboard();

			//now delete the selection
			OpenUndoFrame();
			DeleteSelection();
			CloseUndoFrame();
		}

		/// <summary>
		/// Helper method to paste text/toolbars from the clipboard to the current caret position
		/// replacing the selected text, if any, or inserting the text/toolbars at the caret.
		/// </summary>
		public void PasteFromClipboard()
		{
			// Check system clipboard.  If the contents are different from what we saved, copy the contents.
			if (Clipboard.ContainsText())
			{
				var temp = Clipboard.GetText();
				if (!string.IsNullOrEmpty(temp))
				{
					// If the system text differs from the last copy, another source put it there,
					// so it is inserted as plain text. If it matches, the saved markup is pasted
					// instead, keeping formatting and chunks.
					if (_lastSystemClipboard != temp || _clipboardMarkup == null)
					{
						_mainWindow.PreMsgWndInsert(this, temp);
						if (Symbolate)
							InsertSymbolatedText(temp);
						else
							InsertText(temp);	// We will not be inserting markup like we usually do.
						_mainWindow.PostMsgWndInsert(this, false, false);
						return;
					}
					// Else we are trying to paste the same text with markup.
				}
			}

			// A local copy is used so the value checked is the same one that is inserted.
			var cbMarkup = _clipboardMarkup;	// Local scope cache for resilience to race condition.
			if (!string.IsNullOrEmpty(cbMarkup))
			{
				_mainWindow.PreMsgWndInsert(this, cbMarkup);

				if (Symbolate)
					InsertSymbolatedText(cbMarkup);
				else
					DoInsertText(cbMarkup, false);

				_mainWindow.PostMsgWndInsert(this, false, false);
				return;
			}

			// Else we tried to paste an empty clipboard.
		}
		#endregion

		/// <summary>
		/// Selects text from position p1 to position p2
		/// </summary>
		public void Select(TextPosition p1, TextPosition p2)
		{
			if (!_textContent.ValidatePosition(p1) || !_textContent.ValidatePosition(p2))
				return;

			// An empty range just moves the caret and leaves no selection.
			if (p1 == p2)
			{
				MoveTo(p1);
				return;
			}

			SetSelection(p1, p2, true); //do the selection
			SafeMoveTo(false, p2);
			Invalidate();
		}

		/// <summary>
		/// Selects the entire story of the story run from start to end.
		/// </summary>
		public void SelectAll()
		{
			SetSelection(_textContent.StartPositionOf(), _textContent.EndPositionOf());
		}

		/// <summary>
		/// Change the alignment of the current selection (or in future maybe just the current paragraph)
		/// </summary>
		/// <param name="horizontalJust"></param>
		public void SetHorzJust(HorizontalJust horizontalJust)
		{
			OpenUndoFrame();
			DoSetHorzJust(horizontalJust);
			CloseUndoFrame();
		}

		public void DoSetHorzJust(HorizontalJust horizontalJust)
		{
			// Alignment is ignored entirely when wrapping is off.
			if (_noWrap)
				return;
			
			TextPosition p1, p2;
			//determine the paragraph/offset for the insertion point
			if (HasSelection())
				GetOrderedSelection(out p1, out p2);
			else
				p1 = p2 = CurrentPosition;

			_undoStack.RegisterHorzJust(p1, p2, horizontalJust);

			_textContent.SetHorzJust(p1, p2, horizontalJust);

			MarkAsModified();
			Invalidate();
		}

		public void SetVertJust(VerticalJust vJust)
		{
			OpenUndoFrame();
			DoSetVertJust(vJust);
			CloseUndoFrame();
		}

		public void DoSetVertJust(VerticalJust vJust)
		{
			// The old value is registered before it is overwritten, so undo can restore it.
			_undoStack.RegisterVertJust(_textContent.VJust, vJust);
			_textContent.VJust = vJust;
			MarkAsModified();
			Invalidate();
		}

		public void MoveTo(TextPosition pos)
		{
			if (_textContent.ValidatePosition(pos))
				SafeMoveTo(false, pos);
		}

		public bool CanUndo()
		{
			return _undoStack.CanUndo();
		}

		public bool CanRedo()
		{
			return _undoStack.CanRedo();
		}

		public void Undo()
		{
			if (CanUndo())
			{
				// Spelling is suppressed while the undo replays its edits, then updated once for
				// the net result.
				SuppressSpelling();
				_undoStack.Undo();
				//check for the position being before a slot break.
				//that way, forward (non-backspace) deletes also won't crash
				EvaluatePosition(false);
				RestoreSpelling();
				UpdateSpelling(MsgWndActionType.UndoRedo, null);
			}
		}


		public void Redo()
		{
			if (CanRedo())
			{
				// As in Undo, spelling is updated once after all the redo edits are applied.
				SuppressSpelling();
				_undoStack.Redo();
				//check for the position being before a slot break.
				//that way, forward (non-backspace) deletes also won't crash
				EvaluatePosition(false);
				RestoreSpelling();
				UpdateSpelling(MsgWndActionType.UndoRedo, null);
			}
		}

		//Toggle font for the selection or the next character
		public void ToggleFontStyle(TextFontStyle style)
		{
			OpenUndoFrame();
			switch (style)
			{
				case TextFontStyle.Bold:
					ToggleSelectionStyle(AtomFontStyle.Bold);
					break;
				case TextFontStyle.Italic:
					ToggleSelectionStyle(AtomFontStyle.Italic);
					break;
				case TextFontStyle.Underline:
					ToggleSelectionStyle(AtomFontStyle.Underline);
					break;
				case TextFontStyle.Strikeout:
					ToggleSelectionStyle(AtomFontStyle.Strikeout);
					break;
			}
			CloseUndoFrame();
		}

		public void ToggleSelectionStyle(AtomFontStyle style)
		{
			if (style == AtomFontStyle.Normal)
				return;

			TextPosition start, end;
			//Get the selection, whether it is real or just the positon at the cursor
			GetOrderedSelection(out start, out end, true);

			if (start == null)
				return;

			// The decision uses only the style at the selection start. A mixed selection therefore
			// has the style either added to all of it or removed from all of it.
			TextFormatting tf = _textContent.TextFormatAt(start);
 
			if (tf.FontDescr.GetStyleAttribute(style))
				RemoveSelectedFontStyle(style);
			else
				AddSelectedFontStyle(style);
		}
		
		//used to apply a font style without allowing toggling
		public void SetSelectionStyle(AtomFontStyle style)
		{
			TextPosition start, end;
			GetOrderedSelection(out start, out end);

			if (start == null)
				return;

			// The format is copied so the formatting at start is not mutated before it is
			// registered for undo.
			TextFormatting tf = new TextFormatting(_textContent.TextFormatAt(start));
			tf.FontDescr.SetStyleAttribute(style, true);

			_undoStack.RegisterTextFormat(start, end, tf);
			SetTextFormat(tf);
		}

		public void ChooseAndSetFont()
		{
		}

		public void SetTextFormat(TextFormatting format)
		{
			TextPosition p1, p2;
			GetOrderedSelection(out p1, out p2);
			if (p1 == null)
				return;

			_undoStack.RegisterTextFormat(p1, p2, format);
			Paragraph selPara1, selPara2, curPara;
			int selOffset1, selOffset2, curOffset;

			_textContent.PositionToParaOffset(_selectionStart, out selPara1, out selOffset1);
			_textContent.PositionToParaOffset(_selectionEnd, out selPara2, out selOffset2);
			_textContent.PositionToParaOffset(CurrentPosition, out curPara, out curOffset);

			_textContent.SetTextFormat(p1, p2, format);

			TextPosition currentPos = TextContent.ParaOffsetToPosition(curPara, curOffset);
			_startLine = MakePositionVisible(_startLine, currentPos);
			ResetStartLine(_startLine);
			SetSelection(TextContent.ParaOffsetToPosition(selPara1,
				selOffset1), TextContent.ParaOffsetToPosition(selPara2, selOffset2), true);

			CurrentPosition = TextContent.ParaOffsetToPosition(curPara, curOffset);

			Invalidate();
			MarkAsModified();

		}

		public void SetFont(FontDescr fdescr)
		{
			TextPosition p1, p2;
			GetOrderedSelection(out p1, out p2);
			if (p1 == null)
				return;

			// The undo entry is built from the font alone, with fixed colours.
			_undoStack.RegisterTextFormat(p1, p2, new TextFormatting(fdescr, Color.Black, Color.Transparent));
			Paragraph selPara1, selPara2, curPara;
			int selOffset1, selOffset2, curOffset;

			_textContent.PositionToParaOffset(_selectionStart, out selPara1, out selOffset1);
			_textContent.PositionToParaOffset(_selectionEnd, out selPara2, out selOffset2);
			_textContent.PositionToParaOffset(CurrentPosition, out curPara, out curOffset);

			_textContent.SetFont(fdescr, p1, p2);

			TextPosition currentPos = TextContent.ParaOffsetToPosition(curPara, curOffset);
			_startLine = MakePositionVisible(_startLine, currentPos);
			ResetStartLine(_startLine);
			SetSelection(TextContent.ParaOffsetToPosition(selPara1,
				selOffset1), TextContent.ParaOffsetToPosition(selPara2, selOffset2), true);

			CurrentPosition = TextContent.ParaOffsetToPosition(curPara, curOffset);

			Invalidate();

			MarkAsModified();
		}

		public void SetAllTextFormat(TextFormatting tf)
		{
			SelectAll();
			// Empty text gives no selection. In that case the format is set directly on the last
			// chunk so that new typing uses it.
			if (!HasSelection())
			{
				ContentChunk chunk = _textContent.ChunkFromPosition(_textContent.EndPositionOf());
				chunk.TextFormat = tf;
			}
			else
				SetTextFormat(tf);
			ClearSelection();
		}

		public void SetAllFont(FontDescr fdescr)
		{
			SelectAll();
			// Same empty-text case as SetAllTextFormat; the chunk's existing colours are kept.
			if (!HasSelection())
			{
				ContentChunk chunk = _textContent.ChunkFromPosition(_textContent.EndPositionOf());
				chunk.TextFormat = new TextFormatting(fdescr, chunk.TextFormat.TheColor, chunk.TextFormat.BackgroundColor);
			}
			else
				SetFont(fdescr);
			ClearSelection();
		}

		public void SetParagraphFormat(ParaFormatting format)
		{
			TextPosition p1, p2;
			GetOrderedSelection(out p1, out p2);
			// Without a selection, the format applies to the caret's paragraph and no selection is
			// restored afterwards.
			bool hadSelection = true;
			if (p1 == null)
			{
				p1 = p2 = CurrentPosition;
				hadSelection = false;
			}

			_undoStack.RegisterParaFormat(p1, p2, format);
			Paragraph selPara1 = null, selPara2 = null, curPara;
			int selOffset1 = 0, selOffset2 = 0, curOffset;

			if (hadSelection)
			{
				_textContent.PositionToParaOffset(p1, out selPara1, out selOffset1);
				_textContent.PositionToParaOffset(p2, out selPara2, out selOffset2);
			}

			_textContent.PositionToParaOffset(CurrentPosition, out curPara, out curOffset);

			_textContent.SetParaFormat(p1, p2, format);

			_startLine = MakePositionVisible(_startLine, CurrentPosition);
			ResetStartLine(_startLine);

			if (hadSelection)
				SetSelection(TextContent.ParaOffsetToPosition(selPara1,
					selOffset1), TextContent.ParaOffsetToPosition(selPara2, selOffset2), true);

			CurrentPosition = TextContent.ParaOffsetToPosition(curPara, curOffset);

			Invalidate();
			MarkAsModified();
		}

		public void SetLineAndParaLeading(int leading)
		{
			TextPosition p1, p2;
			GetOrderedSelection(out p1, out p2);
			bool hadSelection = true;
			if (p1 == null)
			{
				p1 = p2 = CurrentPosition;
				hadSelection = false;
			}

			// The format at the caret is registered for undo before leading changes, covering the
			// selected range.
			_undoStack.RegisterParaFormat(p1, p2, _textContent.ParaFormatAt(CurrentPosition));
			Paragraph selPara1 = null, selPara2 = null, curPara;
			int selOffset1 = 0, selOffset2 = 0, curOffset;

			if (hadSelection)
			{
				_textContent.PositionToParaOffset(p1, out selPara1, out selOffset1);
				_textContent.PositionToParaOffset(p2, out selPara2, out selOffset2);
			}

			_textContent.PositionToParaOffset(CurrentPosition, out  curPara, out curOffset);

			_textContent.SetLineLeading(p1, p2, leading);
			_textContent.SetParaLeading(p1, p2, leading);

			_startLine = MakePositionVisible(_startLine, CurrentPosition);
			ResetStartLine(_startLine);

			if (hadSelection)
				SetSelection(TextContent.ParaOffsetToPosition(selPara1,
					selOffset1), TextContent.ParaOffsetToPosition(selPara2, selOffset2), true);

			CurrentPosition = TextContent.ParaOffsetToPosition(curPara, curOffset);

			Invalidate();
			MarkAsModified();

		}

		public void SetBullet(bool doBullet, char bulletChar)
		{
			TextPosition p1, p2;
			GetOrderedSelection(out p1, out p2);
			bool hadSelection = true;
			if (p1 == null)
			{
				p1 = p2 = CurrentPosition;
				hadSelection = false;
			}

			// The end is extended by one position so the paragraph holding the last selected
			// character is included. At the end of the text it stays unchanged.
			if (p2 != null)
				p2 = _textContent.NextPosition(p2) ?? p2;

			_undoStack.RegisterParaFormat(p1, p2, _textContent.ParaFormatAt(CurrentPosition));
			Paragraph selPara1 = null, selPara2 = null, curPara;
			int selOffset1 = 0, selOffset2 = 0, curOffset;

			if (hadSelection)
			{
				_textContent.PositionToParaOffset(p1, out selPara1, out selOffset1);
				_textContent.PositionToParaOffset(p2, out selPara2, out selOffset2);
			}

			_textContent.PositionToParaOffset(CurrentPosition, out curPara, out curOffset);

			bool bulletAdded;
			_textContent.SetBullet(p1, p2, doBullet, bulletChar, out bulletAdded);

			_startLine = MakePositionVisible(_startLine, CurrentPosition);
			ResetStartLine(_startLine);

			if (hadSelection)
				SetSelection(TextContent.ParaOffsetToPosition(selPara1,
					selOffset1), TextContent.ParaOffsetToPosition(selPara2, selOffset2), true);

			CurrentPosition = TextContent.ParaOffsetToPosition(curPara, curOffset);

			Invalidate();
			MarkAsModified();
		}

		public void DecreaseIndent()
		{
			// One indent step equals the tab size. For example, with HorzTabSize 36 the indent
			// changes by -36.
			ChangeIndent(-(int)_textContent.HorzTabSize);
		}

		public void IncreaseIndent()
		{
			ChangeIndent((int)_textContent.HorzTabSize);
		}

		public void ChangeIndent(int delta)
		{
			TextPosition p1, p2;
			GetOrderedSelection(out p1, out p2);
			bool hadSelection = true;
			if (p1 == null)
			{
				p1 = p2 = CurrentPosition;
				hadSelection = false;
			}

			// The end is extended by one position, as in SetBullet.
			if (p2 != null)
				p2 = _textContent.NextPosition(p2) ?? p2;

			_undoStack.RegisterParaFormat(p1, p2, _textContent.ParaFormatAt(CurrentPosition));
			Paragraph selPara1 = null, selPara2 = null, curPara;
			int selOffset1 = 0, selOffset2 = 0, curOffset;

			if (hadSelection)
			{
				_textContent.PositionToParaOffset(p1, out selPara1, out selOffset1);
				_textContent.PositionToParaOffset(p2, out selPara2, out selOffset2);
			}

			_textContent.PositionToParaOffset(CurrentPosition, out  curPara, out  curOffset);

			bool terminatingInc;
			_textContent.ChangeIndent(p1, p2, delta, out  terminatingInc);

			_startLine = MakePositionVisible(_startLine, CurrentPosition);
			ResetStartLine(_startLine);

			if (hadSelection)
				SetSelection(TextContent.ParaOffsetToPosition(selPara1,
					selOffset1), TextContent.ParaOffsetToPosition(selPara2, selOffset2), true);

			CurrentPosition = TextContent.ParaOffsetToPosition(curPara, curOffset);

			Invalidate();
			MarkAsModified();
		}


		//not implementing undo, but there may be some interesting non-obvious
		//issues if the messagewnds were echos.
		public void SetParagraphFormatRange(int startIdx, int nParas, List<ParaFormatting> formats)
		{
			Paragraph selPara1 = null, selPara2 = null, curPara;
			int selOffset1 = 0, selOffset2 = 0, curOffset;

			if (HasSelection())
			{
				_textContent.PositionToParaOffset(_selectionStart, out selPara1, out selOffset1);
				_textContent.PositionToParaOffset(_selectionEnd, out selPara2, out selOffset2);
			}
			else
				selPara1 = null;

			_textContent.PositionToParaOffset(CurrentPosition, out curPara, out curOffset);

			// formats[i] applies to paragraph startIdx + i, so formats must hold at least nParas
			// entries. Missing paragraphs are skipped. A start position equal to the end position
			// formats the whole paragraph containing it.
			for (int i = 0; i < nParas; i++)
			{
				Paragraph para = _textContent.NthParagraph(i + startIdx);
				if (para == null)
					continue;
				_textContent.SetParaFormat(para.StartPositionOf(), para.StartPositionOf(), formats[i]);
			}

			_startLine = MakePositionVisible(_startLine, CurrentPosition);
			ResetStartLine(_startLine);

			if (selPara1 != null)
				SetSelection(TextContent.ParaOffsetToPosition(selPara1,
					selOffset1), TextContent.ParaOffsetToPosition(selPara2, selOffset2));

			CurrentPosition = TextContent.ParaOffsetToPosition(curPara, curOffset);

			Invalidate();
			MarkAsModified();
		}

		private void SafeMoveTo(bool refreshSpelling, TextPosition pos)
		{
			ClearResizingChunk();
			bool refreshed;
			// A copy of the caret is taken before moving. If that old position is no longer valid,
			// or the move refreshed the layout, spelling is fully refreshed instead of being
			// updated incrementally.
			TextPosition spellPos = new TextPosition(CurrentPosition);

			SafeMoveToPosition(pos, out refreshed);
			EvaluatePosition(false);

			if (refreshSpelling || refreshed || !_textContent.ValidatePosition(spellPos))
				UpdateSpelling(MsgWndActionType.Refresh, null);
			else
				UpdateSpelling(MsgWndActionType.Move, spellPos);

			if (refreshed)
				Invalidate();
		}

		#endregion
	}
}
