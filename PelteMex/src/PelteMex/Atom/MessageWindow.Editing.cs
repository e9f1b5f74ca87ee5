/*
 * Implements the message window's editing features: default text formatting, deleting, cursor
 * movement, selecting words, sentences, paragraphs and stems, spell checking, loading and saving
 * files, searching, and turning selected text into symbol buttons. Many public edits bracket their
 * work with OpenUndoFrame and CloseUndoFrame so one user action undoes as a unit. Deletes and
 * inserts are also recorded on _undoStack alongside the changes to _textContent. Deletes compare
 * line heights and the no-wrap flag to choose between a full redraw and a redraw of one line. Bulk
 * edits pause automatic spelling with SuppressSpelling and RestoreSpelling, which share a single
 * saved field, so these pairs must not nest.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PelteMex.Themes;
using PelteMex.LWData;
using PelteMex.Interfaces;
using PelteMex.Core;
using PelteMex.Rubicon.Input;
using ProjectSys;

namespace PelteMex.Atom
{
	public partial class MessageWindow : AtomOpen, IThemeable, IAtomSymbolatable, IWeakMessageHandler<UserSettingsChangedMessage>, IOnScreenKeyboardInput
	{
		#region class level static methods

		/// <summary>
		/// Static, so callers can get paragraph formatting without a window; only the horizontal
		/// justification varies between calls.
		/// </summary>
		public static ParaFormatting DefaultParaFormat(HorizontalJust hJust)
		{
			return new ParaFormatting(1.0f, 10.0f, hJust);
		}

		#endregion
		#region default text format

		/// <summary>
		/// Theme formatting wins; the base class style is used only when no theme helper is
		/// available.
		/// </summary>
		TextFormatting GetBaseTextFormatting()
		{
			ThemePropHelper themeHelper = this.GetThemePropHelper();
			if (themeHelper != null) { return themeHelper.GetTextFormatting(); }

			return base.GetTextFormattingStyle();
		}

		/// <summary>
		/// Caches the base formatting in _defaultTextFormat on first use. Later calls return the
		/// same instance until ResetTextFormattingStyle or RefreshFromTextFormatChange replaces it.
		/// </summary>
		public override TextFormatting GetTextFormattingStyle()
		{
			if (_defaultTextFormat == null) { _defaultTextFormat = GetBaseTextFormatting(); }
			return _defaultTextFormat;
		}

		/// <summary>
		/// Drops the cache and re-reads, so the default comes from the current theme again. Only
		/// the cached field changes here; content already laid out is not reformatted.
		/// </summary>
		public void ResetTextFormattingStyle()
		{
			_defaultTextFormat = null;
			this.GetTextFormattingStyle();
		}

		protected void SetDefaultTF(TextFormatting tf)
		{
			this.RefreshFromTextFormatChange(tf);
		}

		/// <summary>
		/// Copies the current default and changes only the font, so colours and other settings
		/// carry over. _defaultTextFormat is copied without a check, so it must already be filled,
		/// normally by GetTextFormattingStyle.
		/// </summary>
		protected void SetDefaultTFFont(FontDescr descr)
		{
			TextFormatting tf = new TextFormatting(_defaultTextFormat);
			tf.FontDescr = descr;
			this.RefreshFromTextFormatChange(tf);
		}

		protected void SetDefaultTFTextColor(Color color)
		{
			TextFormatting tf = new TextFormatting(_defaultTextFormat);
			tf.TheColor = color;
			this.RefreshFromTextFormatChange(tf);
		}

		protected void SetDefaultTFTextBkgColor(Color color)
		{
			TextFormatting tf = new TextFormatting(_defaultTextFormat);
			tf.BackgroundColor = color;
			this.RefreshFromTextFormatChange(tf);
		}

		/// <summary>
		/// Applies a new base format to all content and keeps the caret at the same logical place.
		/// The caret is saved as a paragraph index plus an offset rather than as a TextPosition,
		/// because resetting the formatting can lay the lines out again. For example, a caret at
		/// paragraph 2, offset 5 returns to paragraph 2, offset 5. The selection is cleared first
		/// because its bounds have the same problem.
		/// </summary>
		void RefreshFromTextFormatChange(TextFormatting newTf)
		{
			if (newTf == null) { return; }

			this.ClearSelection();

			TextPosition curPos = this.CurrentPosition;
			int paraIndex; int offset;
			this.PositionToParaOffset(curPos, out paraIndex, out offset);

			_textContent.ResetBaseTextFormatting(newTf);
			_defaultTextFormat = newTf;

			this.MoveToParaOffset(paraIndex, offset);
			this.Invalidate();

			this.MarkAsModified();
		}

		#endregion

		/// <summary>
		/// Undoable wrapper. DoClear is the worker without a frame, so DoLoadFile can reuse it
		/// inside its caller's frame.
		/// </summary>
		public void Clear()
		{
			this.OpenUndoFrame();

			this.DoClear();

			this.CloseUndoFrame();
		}

		void DoClear()
		{
			// The delete of the whole document is recorded before the content is reset, while the
			// start and end positions still refer to the old text.
			if (_undoStack != null)
			{
				_undoStack.RegisterDelete(_textContent.StartPositionOf(), _textContent.EndPositionOf(), false);
			}

			this.InitializeTextContent();

			this.Invalidate();

			this.MarkAsModified();

			// The predictor is told to drop its previous state because the text it followed is
			// gone.
			if (_mainWindow.ThePredictor != null) { _mainWindow.ThePredictor.ClearPrevious(); }

			// The caret goes to the start of the fresh content, then the position is evaluated
			// again.
			this.MoveCursor(CursorMove.DocumentBegin);

			this.EvaluatePosition(false);

			this.UpdateSpelling(MsgWndActionType.Clear);
		}

		void SuppressSpelling()
		{
			_saveSpellMode = _spellMode;
			_spellMode = MessageWindowSpellMode.None;
		}

		void RestoreSpelling()
		{
			_spellMode = _saveSpellMode;
		}

		#region insertion

		/// <summary>
		/// With a selection, deletes it in its own undo frame. Otherwise deletes the single
		/// character before the caret, and does nothing at the document start, where PrevPosition
		/// returns null.
		/// </summary>
		public void DoBackspace()
		{
			if (this.HasSelection())
			{
				this.OpenUndoFrame();
				this.DeleteSelection();
				this.CloseUndoFrame();
				return;
			}

			TextPosition pos = _textContent.PrevPosition(this.CurrentPosition);
			if (pos == null) { return; }

			this.OpenUndoFrame();
			// Recorded before the text changes so the character can still be captured; pos to pos
			// is a range of one character.
			_undoStack.RegisterDelete(pos, pos, true);

			bool wasUpd;
			TextLine line = _textContent.LineFromPosition(pos);
			// Height before the delete is kept so that a change afterwards can be detected.
			float height = line.GetHeight();
			// Spelling updates stay off during the edit, and a single UpdateSpelling runs after
			// the mode is restored.
			this.SuppressSpelling();

			// DeleteText returns the caret position after the delete and may adjust _startLine. On
			// null the caret and display are left as they are, but spelling, the modified flag and
			// the undo frame are still handled.
			if ((pos = _textContent.DeleteText(pos, pos, ref _startLine, out wasUpd)) != null)
			{
				line = _textContent.LineFromPosition(pos);
				// Three levels of redraw. A reflow or height change moves the caret, resets the
				// start line and repaints everything. A horizontal scroll in no-wrap mode moves
				// and repaints. Otherwise only the current line is redrawn from pos.
				if (wasUpd || line.GetHeight() != height)
				{
					this.SafeMoveTo(false, pos);
					this.ResetStartLine(_startLine);
					this.Invalidate();
				}
				else if (_noWrap && MustScrollLeftOrRight(pos))
				{
					this.SafeMoveTo(false, pos);
					this.Invalidate();
				}
				else
				{
					this.CurrentPosition = pos;
					this.DisplayLineFrom(pos);
					this.EvaluatePosition(false);
				}
			}

			this.RestoreSpelling();
			this.UpdateSpelling(MsgWndActionType.Delete);

			this.MarkAsModified();

			this.CloseUndoFrame();
		}

		/// <summary>
		/// Forward delete, mirroring DoBackspace but removing the character at the caret instead of
		/// the one before it.
		/// </summary>
		public void DoDelete()
		{
			if (this.HasSelection())
			{
				this.OpenUndoFrame();
				this.DeleteSelection();
				this.CloseUndoFrame();
				return;
			}

			// At the document end there is nothing after the caret to delete, so no undo frame is
			// opened.
			if (_textContent.NextPosition(this.CurrentPosition) == null) { return; }

			this.OpenUndoFrame();
			_undoStack.RegisterDelete(this.CurrentPosition, this.CurrentPosition, false);

			TextPosition nextPos;
			bool wasUpdated;
			TextLine line = _textContent.LineFromPosition(this.CurrentPosition);
			float height = line.GetHeight();
			this.SuppressSpelling();

			if ((nextPos = _textContent.DeleteText(this.CurrentPosition, this.CurrentPosition, ref _startLine, out wasUpdated)) != null)
			{
				line = _textContent.LineFromPosition(nextPos);
				if (wasUpdated || line.GetHeight() != height)
				{
					this.SafeMoveTo(false, nextPos);
					this.ResetStartLine(_startLine);
					this.Invalidate();
				}
				else if (_noWrap && MustScrollLeftOrRight(nextPos))
				{
					this.SafeMoveTo(false, nextPos);
					this.Invalidate();
				}
				else
				{
					this.CurrentPosition = nextPos;
					this.DisplayLineFrom(nextPos);
					this.EvaluatePosition(false);
				}
			}

			this.RestoreSpelling();
			this.UpdateSpelling(MsgWndActionType.Delete);

			this.MarkAsModified();

			this.CloseUndoFrame();
		}

		#endregion
		#region Cursor Movement

		/// <summary>
		/// Maps a move to a target position without moving the caret. Null means the move is
		/// impossible, such as Up on the first line or Left at the start, or the move is unknown.
		/// Up and Down keep the caret's horizontal pixel x: they take the x of pos in the current
		/// line and pick the position nearest that x in the neighbouring line. PageUp and PageDown
		/// are exceptions, because they move the caret themselves.
		/// </summary>
		TextPosition NewCursorPos(CursorMove mv, TextPosition pos)
		{
			switch (mv)
			{
				case CursorMove.Left:
					return _textContent.PrevPosition(pos);
				case CursorMove.Right:
					return _textContent.NextPosition(pos);
				case CursorMove.Up:
					{
						TextLine curLine = _textContent.LineFromPosition(pos);
						TextLine prevLine = _textContent.PrevLine(curLine);
						if (prevLine == null) { return null; }
						float xpos = curLine.XFromPos(pos);
						float xoffset;
						ContentChunk exc;
						return prevLine.PosFromX(xpos, true, out exc, out xoffset);
					}
				case CursorMove.Down:
					{
						TextLine curLine = _textContent.LineFromPosition(pos);
						TextLine nextLine = _textContent.NextLine(curLine);
						if (nextLine == null) { return null; }
						float xpos = curLine.XFromPos(pos);
						float xoffset;
						ContentChunk exc;
						return nextLine.PosFromX(xpos, true, out exc, out xoffset);

					}
				case CursorMove.Home:
					return _textContent.LineFromPosition(pos).StartPositionOf();
				case CursorMove.End:
					return _textContent.LineFromPosition(pos).EndPositionOf();
				case CursorMove.ParagraphBegin:
					return _textContent.ParagraphFromPosition(pos).StartPositionOf();
				case CursorMove.ParagraphEnd:
					return _textContent.ParagraphFromPosition(pos).EndPositionOf();
				case CursorMove.DocumentBegin:
					return _textContent.StartPositionOf();
				case CursorMove.DocumentEnd:
					return _textContent.EndPositionOf();
				case CursorMove.WordBack:
					return _textContent.MoveBackWord(pos);
				case CursorMove.WordForward:
					return _textContent.MoveForwardWord(pos);
				case CursorMove.SentenceBack:
					return _textContent.MoveBackSentence(pos);
				case CursorMove.SentenceForward:
					return _textContent.MoveForwardSentence(pos);
				case CursorMove.ParagraphBack:
					return _textContent.MoveBackParagraph(pos);
				case CursorMove.ParagraphForward:
					return _textContent.MoveForwardParagraph(pos);
				case CursorMove.PageDown:
					// The caret has already moved here, so the result is simply the new
					// CurrentPosition.
					this.PageDown();
					return this.CurrentPosition;
				case CursorMove.PageUp:
					this.PageUp();
					return this.CurrentPosition;
				default:
					return null;
			}
		}

		#endregion

		#region Word Selection

		/// <summary>
		/// Returns null when there is no word at pos. The word end found here is its last
		/// character, because GetText takes an inclusive end. Select takes an exclusive end, which
		/// is why other callers add NextPosition first.
		/// </summary>
		public string GetWordAtPosition(TextPosition pos, out TextPosition startWordPos)
		{
			TextPosition endWordPos;
			if (!_textContent.FindWordAtPosition(pos, true, out startWordPos, out endWordPos)) { return null; }
			return _textContent.GetText(startWordPos, endWordPos);
		}

		public void DeleteWord()
		{
			TextPosition startWordPos;
			TextPosition endWordPos;
			if (!_textContent.FindWordAtPosition(this.CurrentPosition, true, out startWordPos, out endWordPos)) { return; }

			this.OpenUndoFrame();

			// Moves one past the last character for Select. If the caret lies beyond that point,
			// the range is stretched to the caret, so text between the word and the caret is
			// deleted too.
			endWordPos = _textContent.NextPosition(endWordPos);
			if (endWordPos < this.CurrentPosition) { endWordPos = this.CurrentPosition; }
			this.Select(startWordPos, endWordPos);
			this.DeleteSelection();

			this.CloseUndoFrame();
		}

		public void SelectWord()
		{
			TextPosition startWordPos;
			TextPosition endWordPos;
			if (!_textContent.FindWordAtPosition(this.CurrentPosition, true, out startWordPos, out endWordPos)) { return; }
			endWordPos = _textContent.NextPosition(endWordPos);

			this.Select(startWordPos, endWordPos);
		}

		/// <summary>
		/// Returns an empty string rather than null when there is no word, and trims surrounding
		/// whitespace.
		/// </summary>
		public string GetCurrentWord()
		{
			TextPosition startWordPos;
			TextPosition endWordPos;
			if (!_textContent.FindWordAtPosition(this.CurrentPosition, true, out startWordPos, out endWordPos)) { return ""; }

			string text = _textContent.GetText(startWordPos, endWordPos);
			if (text == null) { return ""; }
			return text.Trim();
		}

		/// <summary>
		/// Walks every word from the document start and checks each one. An unknown word is
		/// selected and shown in a modal dialog. The caret's paragraph and offset are saved first
		/// and restored at the end. When SpellCheck is null, the null-conditional gives null, which
		/// also counts as not found. Cancel ends the walk through the break, and the caret is still
		/// restored and the completion message still shown.
		/// </summary>
		public async Task SpellCheck()
		{
			Paragraph para;
			int offset;

			_textContent.PositionToParaOffset(this.CurrentPosition, out para, out offset);
			this.MoveCursor(CursorMove.DocumentBegin);

			_suspendAuto = true;
			TextPosition startPos;
			while ((startPos = _textContent.MoveToStartOfWord(this.CurrentPosition, false)) != null)
			{
				TextPosition endPos;
				if ((endPos = _textContent.FindWordEnd(startPos, false)) == null) { break; }
				string word = this.GetText(startPos, endPos, GetTextType.Plain, false, false, false);

				TextPosition when;
				string sentence = this.GetSentenceAtPosition(startPos, out when);

				List<string> options = null;
				// endPos becomes one past the word; it serves both as the exclusive selection end
				// and as the next place to search from.
				endPos = _textContent.NextPosition(endPos);
				// Embedded objects are never sent to the spell checker.
				if (!this.IsEmbeddedObject(_textContent.CharacterAt(startPos)))
				{
					if (LWDataManager.SpellCheck?.CheckWordAndSuggest(LWDataManager.ActiveLemmaBoss, word, out options) != true)
					{
						// it's not in the dictionary. Show the spell check message
						this.Select(startPos, endPos);
						using (ISpellCheckDialog scm = AppMngr.GetSystemDialog<ISpellCheckDialog>(this.MainWindow))
						{
							if (scm == null) { return; } // no spellcheck window? We're all done.
							scm.InitializeDialog(_mainWindow, this, word, sentence, true, (this is LabelEditor), options); // allow Ignore
							this.AllowEndEditInPlace = false;
							var r = await scm.ShowDlg();
							this.AllowEndEditInPlace = true;
							if (r == DialogReturn.Cancel)
							{
								this.ClearSelection();
								break; // Entire Spell Check process has been cancelled.
							}
						}

						if (this.HasSelection())
						{
							// Move past the spell checked word/sentence, to previously unchecked text.
							this.MoveToEndOfSelection();
						}
						// Skips the assignment below, so the next pass starts from wherever the
						// caret is after the dialog.
						continue; // pick up where we left off
					}
				}

				// Null means the word ended at the document end, so nothing is left to check.
				if (endPos == null) { break; }
				this.CurrentPosition = endPos;
			}
			_suspendAuto = false;

			// Restored by paragraph and offset because corrections may change lengths. When no
			// position exists for the saved offset, the end of the paragraph is used.
			TextPosition startPos2 = TextContent.ParaOffsetToPosition(para, offset);
			if (startPos2 == null) { startPos2 = para.EndPositionOf(); }
			this.MoveTo(startPos2);

			AtomMessageBox.AskOk(this.MainWindow, "The spelling check is complete.");
		}

		public bool IsEmbeddedObject(string ch)
		{
			return _textContent.IsEmbeddedObject(ch);
		}

		/// <summary>
		/// startSentPos receives the sentence start, and the returned text is trimmed; it is null
		/// when GetText gives nothing.
		/// </summary>
		public string GetSentenceAtPosition(TextPosition pos, out TextPosition startSentPos)
		{
			TextPosition endSentPos;
			_textContent.SentenceBoundaryFromPosition(pos, out startSentPos, out endSentPos);
			string text = _textContent.GetText(startSentPos, endSentPos);
			if (text != null) { text = text.Trim(); }
			return text;
		}

		public string GetParagraphAtPosition(TextPosition pos)
		{
			Paragraph para = _textContent.ParagraphFromPosition(pos);
			if (para == null) { return null; }
			return _textContent.GetText(para.StartPositionOf(), para.EndPositionOf());
		}

		/// <summary>
		/// Select takes an exclusive end, so the end moves one step past the paragraph's end
		/// position to include it. In the last paragraph, where no next position exists, the end
		/// position itself is used.
		/// </summary>
		public void DeleteParagraph()
		{
			Paragraph para = _textContent.ParagraphFromPosition(this.CurrentPosition);
			if (para == null) { return; }

			TextPosition endPos = _textContent.NextPosition(para.EndPositionOf()) ?? para.EndPositionOf();
			this.Select(para.StartPositionOf(), endPos);
			this.DeleteSelection();
		}

		/// <summary>
		/// Returns the current sentence as document markup, or an empty string when either sentence
		/// bound is missing.
		/// </summary>
		public string CurrentSentenceMarkup()
		{
			TextPosition startSentPos, endSentPos;
			_textContent.SentenceBoundaryFromPosition(this.CurrentPosition, out startSentPos, out endSentPos);
			if (startSentPos != null && endSentPos != null)
			{
				return _textContent.GetText(startSentPos, endSentPos, GetTextType.DocumentMarkup, true, true, true);
			}
			return "";
		}

		public void DeleteSentence()
		{
			TextPosition startSentPos, endSentPos;
			_textContent.SentenceBoundaryFromPosition(this.CurrentPosition, out startSentPos, out endSentPos);
			this.Select(startSentPos, endSentPos);
			this.DeleteSelection();
		}

		#endregion
		#region Stem Selection

		/// <summary>
		/// The stem is the run of word characters just before the caret, or just after the
		/// selection. An empty string means no stem.
		/// </summary>
		public string GetStem(bool skipOverSpace)
		{
			TextPosition stemStart;
			TextPosition stemEnd;
			if (!GetStemPositions(skipOverSpace, out stemStart, out stemEnd)) { return ""; }
			return _textContent.GetText(stemStart, stemEnd);
		}

		/// <summary>
		/// On failure the selection is replaced by a caret at stemStart and false is returned. On
		/// success the stem is selected with an exclusive end.
		/// </summary>
		public bool SelectStem(bool skipOverSpace)
		{
			TextPosition stemStart;
			TextPosition stemEnd;
			if (!GetStemPositions(skipOverSpace, out stemStart, out stemEnd))
			{
				MoveTo(stemStart);
				return false;
			}

			TextPosition nextEnd = _textContent.NextPosition(stemEnd);
			if (nextEnd == null)
			{
				this.MoveTo(stemStart);
				return false;
			}

			Select(stemStart, nextEnd);
			return true;
		}

		/// <summary>
		/// A named marker is embedded at the caret so its place survives the select and insert,
		/// even when newStem differs in length from the old stem. ExtractPositionMarker then gives
		/// that place back. If it returns null, the caret stays where InsertText left it.
		/// </summary>
		public void ReplaceStem(string newStem, bool skipOverSpace)
		{
			_textContent.EmbedPositionMarker(CurrentPosition, "ReplacePosition");
			SelectStem(skipOverSpace);
			InsertText(newStem);
			TextPosition caretPosition = _textContent.ExtractPositionMarker("ReplacePosition");
			if (caretPosition != null) SafeMoveTo(true, caretPosition); 
        }

		/// <summary>
		/// skipOverSpace is false, so only a stem directly before the caret is replaced. After a
		/// space no stem is found, the caret stays put, and the prediction is inserted there.
		/// </summary>
		public void InsertPrediction(string predString)
		{
			ReplaceStem(predString, false);
		}

		public void InsertPhrasePrediction(string phrase)
		{
		}

		#endregion
		#region general selection

		/// <summary>
		/// In selecting mode the selection is kept, and its bounds are swapped if needed so
		/// _selectionEnd is the earlier one, where the caret goes. Otherwise the selection is
		/// dropped.
		/// </summary>
		public void MoveToStartOfSelection()
		{
			if (!HasSelection()) { return; }

			TextPosition startPos;
			TextPosition endPos;
			GetOrderedSelection(out startPos, out endPos);

			if (_isSelecting)
			{
				if (this._selectionStart < this._selectionEnd) { this.SwapSelectionBonds(); }
			}
			else { this.ClearSelection(); }

			this.SafeMoveTo(false, startPos);
		}

		/// <summary>
		/// Works like MoveToStartOfSelection, but the caret goes one past the last selected
		/// character. At the document end it goes to that character itself, and _selectionEnd
		/// becomes the later bound.
		/// </summary>
		void MoveToEndOfSelection()
		{
			if (!HasSelection()) { return; }

			TextPosition startPos;
			TextPosition endPos;
			GetOrderedSelection(out startPos, out endPos);

			TextPosition endPos2 = _textContent.NextPosition(endPos);
			if (endPos2 == null) { endPos2 = endPos; }

			if (_isSelecting)
			{
				if (this._selectionStart > this._selectionEnd) { this.SwapSelectionBonds(); }
			}
			else { this.ClearSelection(); }

			this.SafeMoveTo(false, endPos2);
		}

		public void SwapSelectionBonds()
		{
			TextPosition temp = this._selectionStart;
			this._selectionStart = this._selectionEnd;
			this._selectionEnd = temp;
		}

		public void InsertBeforeSelection(string text)
		{
			this.MoveToStartOfSelection();
			this.OpenUndoFrame();
			this.InsertText(text);
			this.CloseUndoFrame();
		}

		public void InsertAfterSelection(string text)
		{
			this.MoveToEndOfSelection();
			this.OpenUndoFrame();
			this.InsertText(text);
			this.CloseUndoFrame();
		}

		/// <summary>
		/// Example: for "the cat" with the caret after "t", the previous character is a word
		/// character. p1 and p2 both start on "t", then p1 steps back while the character before it
		/// is a word character, stopping on "c" at the space. The result is true, covering "cat".
		/// With skipOverSpace, trailing spaces such as in "cat  " are skipped first. If no word
		/// character comes before the cursor, the method returns false with p1 at the cursor. With
		/// a selection, the cursor starts one past the selection's last character.
		/// </summary>
		bool GetStemPositions(bool skipOverSpace, out TextPosition p1, out TextPosition p2)
		{
			p1 = null; p2 = null;

			TextPosition cursor = null;
			if (HasSelection())
			{
				TextPosition startPos;
				GetOrderedSelection(out startPos, out cursor);
				// If the selection reaches the document end there is no place after it, so the
				// method returns false and p1 stays null.
				if (cursor == null || (cursor = _textContent.NextPosition(cursor)) == null) { return false; }
			}
			else { cursor = new TextPosition(this.CurrentPosition); }

			Paragraph para = _textContent.ParagraphFromPosition(cursor);
			if (para == null)
			{
				p1 = new TextPosition(this.CurrentPosition);
				return false;
			}
			TextPosition paraStart = para.StartPositionOf();

			if (skipOverSpace)
			{
				while (cursor > paraStart)
				{
					if (!LWDataManager.IsWhiteSpace(this.PrevCharacter(cursor))) { break; }
					cursor = _textContent.PrevPosition(cursor);
				}
			}

			string tempChar = this.PrevCharacter(cursor);
			if (cursor == paraStart || !LWDataManager.IsWordCharacter(tempChar))
			{
				p1 = new TextPosition(cursor);
				return false;
			}

			p1 = _textContent.PrevPosition(cursor);
			p2 = new TextPosition(p1);
			while (p1 > paraStart)
			{
				if (!LWDataManager.IsWordCharacter(this.PrevCharacter(p1))) { break; }
				p1 = _textContent.PrevPosition(p1);
			}

			return true;
		}

		/// <summary>
		/// True when the chunk holding the character before pos is a symbol button. Always false at
		/// the document start.
		/// </summary>
		bool PrevCharIsSymButton(TextPosition pos)
		{
			TextPosition prevPos = _textContent.PrevPosition(pos);
			if (prevPos == null) { return false; }

			if (_textContent.ChunkFromPosition(prevPos) is SymButtonChunk) { return true; }
			return false;
		}

		/// <summary>
		/// Returns an empty string at the document edges instead of null, so character tests need
		/// no null check.
		/// </summary>
		string NextCharacter(TextPosition pos)
		{
			TextPosition np = _textContent.NextPosition(pos);
			if (np == null) { return string.Empty; }
			return _textContent.CharacterAt(np);
		}

		string PrevCharacter(TextPosition pos)
		{
			TextPosition pp = _textContent.PrevPosition(pos);
			if (pp == null) { return string.Empty; }
			return _textContent.CharacterAt(pp);
		}

		/// <summary>
		/// SelectionStart and SelectionEnd are handled before the selecting-mode check, so they
		/// never extend a selection. The caret is shown afterwards because ExtendSelection hides it
		/// while a selection exists.
		/// </summary>
		public void MoveCursor(CursorMove cursorMove)
		{
			if (cursorMove == CursorMove.SelectionStart)
			{
				this.MoveToStartOfSelection();
				return;
			}
			if (cursorMove == CursorMove.SelectionEnd)
			{
				this.MoveToEndOfSelection();
				return;
			}

			if (_isSelecting)
			{
				this.ExtendSelection(cursorMove);
				return;
			}

			this.ClearSelection();

			TextPosition newPos = this.NewCursorPos(cursorMove, this.CurrentPosition);
			if (newPos != null)
			{
				this.SafeMoveTo(false, newPos);
			}

			_mainWindow.ShowCaret(this);
		}

		public void ExtendSelection(CursorMove cursorMove)
		{
			TextPosition newPos = NewCursorPos(cursorMove, this.CurrentPosition);
			if (newPos != null) { this.ExtendSelection(newPos); }
		}

		/// <summary>
		/// While _isSelecting is true, MoveCursor extends the selection instead of moving the
		/// caret.
		/// </summary>
		public void BeginSelection() { _isSelecting = true; }
		public void EndSelection() { _isSelecting = false; }

		/// <summary>
		/// On the first extension the anchor is fixed at the caret, and the other bound then
		/// follows newPos and the caret. Moving back onto the anchor collapses to a plain caret.
		/// The caret is hidden or shown only when a selection appears or disappears.
		/// </summary>
		public void ExtendSelection(TextPosition newPos)
		{
			bool hadSelection = this.HasSelection();
			if (newPos != null && newPos != this.CurrentPosition)
			{
				if (this.HasSelection() && newPos == _selectionStart)
				{
					this.ClearSelection();
					this.SafeMoveTo(false, newPos);
				}
				else
				{
					if (!HasSelection())
					{
						// The first call fixes the anchor at the current caret; the second moves
						// the other bound to newPos.
						this.SetSelection(this.CurrentPosition, true, null, false, false);
					}
					this.SetSelection(null, false, newPos, true, true);
					CurrentPosition = newPos;
					// Scrolls only when newPos would otherwise be off screen, which is detected by
					// a changed start line.
					TextLine newStartLine = this.MakePositionVisible(_startLine, newPos);
					if (newStartLine != this._startLine) { this.ResetStartLine(newStartLine); }
					this.EvaluatePosition(false);
					this.UpdateSpelling(MsgWndActionType.ExtendSelection);
				}

				this.Invalidate();
			}

			bool hasSelection = HasSelection();
			if (hadSelection != hasSelection)
			{
				if (hasSelection) { _mainWindow.HideCaret(this); }
				else { _mainWindow.ShowCaret(this); }
			}

		}

		#endregion
		#region i/o

		/// <summary>
		/// Asks for a name only when none is set. If the dialog is cancelled, the name stays empty
		/// and false is returned. Creates a missing folder, overwrites the file with the whole text
		/// as UTF-16 (Encoding.Unicode), and clears _isModified only after the write.
		/// </summary>
		public async Task<bool> SaveFile()
		{
			if (string.IsNullOrEmpty(_filename))
			{
				_filename = await this.AskForFileName(ASK_TEXT_PROMPT);
			}
			if (string.IsNullOrEmpty(_filename)) { return false; }

			FileInfo fi = new FileInfo(_filename);
			if (!fi.Directory.Exists) { fi.Directory.Create(); }
			using (StreamWriter sw = new StreamWriter(fi.FullName, false, System.Text.Encoding.Unicode))
			{
				string text = _textContent.GetText(null, null, GetTextType.Plain, true, true, true); // all text
				if (text != null) { sw.Write(text); }
			}

			_isModified = false;
			return true;
		}

		/// <summary>
		/// Offers to save only when the content is modified and not empty. Yes followed by a
		/// cancelled save aborts, and No discards. _filename is reset so the next save asks for a
		/// name.
		/// </summary>
		public async Task NewFile()
		{
			string currentText = _textContent.GetText(null, null);
			if (this._isModified && currentText != null && currentText.Length > 0)
			{
				var r = await AtomMessageBox.AskYesNo(_mainWindow, "Do you want to save the current message window contents?");
				if (r == DialogReturn.Yes)
				{
					if (!(await this.SaveFile())) { return; }
				}
			}

			this._filename = null;
			this.Clear();
		}

		/// <summary>
		/// Proposes the first free default name in the text folder: if File1 and File2 with the
		/// first text extension exist, File3 is offered. Returns null when the picker is cancelled.
		/// </summary>
		async Task<string> AskForFileName(string prompt)
		{
			FileExtInfo info = FileExtensionManager.GetFileInfo(FileType.FileTypeText);
			string path = this.TextStartPath();
			int count = 1;
			string defName;
			do
			{
				defName = "File" + count + info.ExtensionList[0];
				count++;
			} while (File.Exists(Path.Combine(path, defName)));
			string fullPath = Path.Combine(path, defName);

			var queryResult = await AppMngr.AppUI.QueryFile(FilePickerOperation.SaveFile, prompt, fullPath, new FileExtInfo[] { info });
			if (queryResult == null) { return null; }

			string retval = queryResult;
			return retval;
		}

		/// <summary>
		/// _filename is replaced only when a name was chosen, so cancelling keeps the old name.
		/// </summary>
		public async Task<bool> SaveFileAs()
		{
			string fileName = await this.AskForFileName(ASK_TEXT_PROMPT);
			if (fileName != null)
			{
				this._filename = fileName;
				return await this.SaveFile();
			}
			return false;
		}

		public bool SaveFileTo(string internalPath)
		{
			return false;
		}

		String TextStartPath()
		{
			return AppMngr.AppUI.AppStrings[SysStrFileDlg.TextFiles];
		}

		/// <summary>
		/// Writes plain text as UTF-8 to a chosen file, without changing _filename or _isModified,
		/// unlike SaveFile.
		/// </summary>
		public async Task<bool> SaveAsText()
		{
			string fileName = await this.AskForFileName("File Name");
			if (fileName == null) { return false; }

			using (StreamWriter sw = new StreamWriter(fileName, false, System.Text.Encoding.UTF8))
			{
				string text = _textContent.GetText(null, null); // all text, no formatting
				if (text != null) { sw.Write(text); }
			}
			return true;
		}

		/// <summary>
		/// Wraps the load in one undo frame. The formatted flag is ignored here, unlike in
		/// ChooseAndLoadFile.
		/// </summary>
		public bool LoadFile(string fileName)
		{
			this.OpenUndoFrame();
			bool bWasFormatted;
			bool retVal = DoLoadFile(fileName, out bWasFormatted);
			this.CloseUndoFrame();

			return retVal;
		}

		private bool HasMarkup(string text)
		{
			return TextMarkupTag.HasTag(text, TextMarkupTagType.AnyTag);
		}

		/// <summary>
		/// Returns false for an empty name or a missing file before touching the content. DoClear
		/// records the delete, and the loaded text is recorded as one insert covering the whole
		/// document, so the caller's frame undoes the load.
		/// </summary>
		private bool DoLoadFile(string fileName, out bool bWasFormatted)
		{
			bWasFormatted = false;
			if (fileName == null || fileName.Length == 0) { return false; }
			if (!File.Exists(fileName)) { return false; }

			this.DoClear();

			string text = "";
            // Encoding.Default is only the fallback; a byte order mark, such as the UTF-16 one
            // SaveFile writes, overrides it.
            using (StreamReader sr = new StreamReader(fileName, System.Text.Encoding.Default, true))
            {
				text = sr.ReadToEnd();
				if (text != null && text.Length > 0)
				{
					// Markup is detected on the raw file text, before any conversion.
					bWasFormatted = this.HasMarkup(text);
					text = this.MaybeConvertFromASCII(text);
					this.SuppressSpeech = true;
					bool wasUpd;
					_textContent.InsertText(text, null, out wasUpd);
					this.SuppressSpeech = false;
				}
			}

			TextPosition newPos = _textContent.StartPositionOf();
			_startLine = _textContent.LineFromPosition(newPos);
			this.SafeMoveTo(true, newPos);
			this.ResetStartLine(_startLine);
			this.Invalidate();

			_undoStack.RegisterInsert(text, _textContent.StartPositionOf(), _textContent.EndPositionOf());

			// DoClear marked the window modified, but it now matches the file on disk.
			_isModified = false;

			return true;
		}

		/// <summary>
		/// Text without _ourTextId is treated as raw and converted with ConvertRawText; text
		/// containing it is inserted as it is.
		/// </summary>
		string MaybeConvertFromASCII(string text)
		{
			if (!this.IsOurText(text)) { text = TextContent.ConvertRawText(text); }
			return text;
		}

		bool IsOurText(string text)
		{
			return text.Contains(_ourTextId);
		}

		/// <summary>
		/// Offers to save, picks a file and loads it. If the file had no markup and symbolating is
		/// requested, by the argument or by Symbolate, the whole text is selected and symbolated.
		/// This happens in the same undo frame as the load.
		/// </summary>
		public async Task ChooseAndLoadFile(bool doSymbolate)
		{
			string currentText = _textContent.GetText(null, null);
			if (_isModified && currentText != null && currentText.Length > 0)
			{
				var r = await AtomMessageBox.AskYesNo(_mainWindow, "Do you want to save the current message window contents?");
				if (r == DialogReturn.Yes)
				{
					if (!(await this.SaveFile())) { return; }
				}
			}

			string path = TextStartPath();
			FileExtInfo[] info = { FileExtensionManager.GetFileInfo(FileType.FileTypeText) };
			string fileName = await AppMngr.AppUI.QueryFile(FilePickerOperation.OpenFile, "Select Text To Load", path, info);
			if (fileName == null) { return; }

			this.OpenUndoFrame();

			bool bWasFormatted;
			this.DoLoadFile(fileName, out bWasFormatted);

			if (!bWasFormatted)
			{
				if (doSymbolate || this.Symbolate)
				{
					this.SelectAll();
					this.DoSymbolateSelection();
				}
			}

			this.CloseUndoFrame();
		}

		#endregion

		#region Search

		/// <summary>
		/// The string comes from the system keyboard, and null means the user cancelled. It is kept
		/// in _searchString for SearchAgain.
		/// </summary>
		public async Task<bool> Search()
		{
			string searchString = await this.MainWindow.KeyboardManager.GetStringWithSysKeyboard("Enter Search", "", false);
			if (searchString == null) { return false; }

			this.ClearSelection();

			this._searchString = searchString;
			return await this.SearchAgain();
		}

		/// <summary>
		/// With no earlier string, this prompts through Search, which calls back here. With a
		/// selection, the search starts one past its last character so the same match is not found
		/// again. The search runs forward to the end, then wraps from the start to just before the
		/// caret. A match is selected with an exclusive end.
		/// </summary>
		public async Task<bool> SearchAgain()
		{
			if (this._searchString == null) { return await Search(); }

			if (this.HasSelection())
			{
				TextPosition startPos;
				TextPosition endPos;
				this.GetOrderedSelection(out startPos, out endPos);
				this.CurrentPosition = _textContent.NextPosition(endPos) ?? endPos;
				this.ClearSelection();
			}

			TextPosition end = _textContent.EndPositionOf();
			TextPosition foundStart;
			TextPosition foundEnd;
			if (_textContent.Find(_searchString, false, this.CurrentPosition, end, out foundStart, out foundEnd))
			{
				this.Select(foundStart, _textContent.NextPosition(foundEnd));
				return true;
			}

			// try to find it from the top to our current spot
			TextPosition currentPrev = _textContent.PrevPosition(this.CurrentPosition);
			// currentPrev is null at the document start, where the forward pass has already
			// covered everything.
			if (currentPrev != null && _textContent.Find(_searchString, false, _textContent.StartPositionOf(), currentPrev, out foundStart, out foundEnd))
			{
				this.Select(foundStart, _textContent.NextPosition(foundEnd));
				return true;
			}

			return false;
		}
		#endregion

		public void SymbolateSelection()
		{
			this.OpenUndoFrame();

			this.DoSymbolateSelection();

			this.CloseUndoFrame();
		}

		/// <summary>
		/// Splits the selection into word and non-word chunks with their formats, then deletes it.
		/// The text is rebuilt by taking the longest match from FindLongestSymbolateMatch each time
		/// and inserting it as symbol-button markup in that chunk's first format. The loop advances
		/// only through the ref idx. A label equal to "\0" starts a new paragraph instead. Speech
		/// and spelling stay off for the whole loop.
		/// </summary>
		void DoSymbolateSelection()
		{
			if (!this.HasSelection()) { return; }

			this.SuppressSpeech = true;
			this.SuppressSpelling();

			List<TextFormatPair> pairs = this.BuildTextPairsFromSelection();
			this.DeleteSelection(); // must do this BEFORE inserting so selection change callbacks don't come along until symbols are inserted

			if (pairs != null)
			{
				for (int idx = 0; idx < pairs.Count; )
				{
					string label;
					SymbolReference symbolRef;

					TextFormatting format = pairs[idx].Format;
					FindLongestSymbolateMatch(pairs, ref idx, out label, out symbolRef);

					string markup = EncodeSymbolButton(format, label, symbolRef);
					this._mainWindow.PreMsgWndInsert(this, "");
					if (label == "\0")
					{
						this.NewParagraph();
					}
					else
					{
						this.DoInsertText(markup, false);
					}
					this._mainWindow.PostMsgWndInsert(this, false, false);
				}
			}

			this.SuppressSpeech = false;
			this.RestoreSpelling();
		}

		/// <summary>
		/// Walks the ordered selection, inclusive of its end, one chunk at a time. Each chunk keeps
		/// a new copy of the format at its first character. For "Hi, you" this gives "Hi" as a
		/// word, ", " as non-word with punctuation, and "you" as a word. Returns null when there is
		/// no selection start.
		/// </summary>
		List<TextFormatPair> BuildTextPairsFromSelection()
		{
			TextPosition startPos, endPos;
			GetOrderedSelection(out startPos, out endPos);
			if (startPos == null) { return null; }

			List<TextFormatPair> pairs = new List<TextFormatPair>();
			while (startPos <= endPos)
			{
				TextFormatting tf = _textContent.TextFormatAt(startPos);
				string chunk;
				bool isWord;
				bool hasPunc;

				if (!this.GetTextChunk(ref startPos,  endPos, out chunk, out isWord, out hasPunc)) { break; }

				pairs.Add(new TextFormatPair(chunk, new TextFormatting(tf), isWord, hasPunc));
			}
			return pairs;
		}

		/// <summary>
		/// Reads the longest run of word characters, or of non-word characters, starting at pos,
		/// and moves pos past it. Returns false once pos is past endPos. hasPunc is set for a
		/// non-word run containing punctuation.
		/// </summary>
		public bool GetTextChunk(ref TextPosition pos, TextPosition endPos, out string textChunk, out bool isWord, out bool hasPunc)
		{
			textChunk = ""; hasPunc = false;
			if (pos > endPos) { isWord = false; return false; }

			isWord = LWDataManager.IsWordCharacter(_textContent.CharacterAt(pos));
			if (isWord)
			{
				do
				{
					textChunk += _textContent.CharacterAt(pos);
					pos = _textContent.NextPosition(pos);
					if (!(pos <= endPos)) { break; }
				} while (LWDataManager.IsWordCharacter(_textContent.CharacterAt(pos)));
			}
			else
			{
				string ch;
				do
				{
					string s = _textContent.CharacterAt(pos);
					// Only the first char of each character string is tested for punctuation.
					if (!string.IsNullOrEmpty(s) && char.IsPunctuation(s, 0)) { hasPunc = true; }
					textChunk += s;
					pos = _textContent.NextPosition(pos);
					ch = _textContent.CharacterAt(pos);
				} while (pos <= endPos && !LWDataManager.IsWordCharacter(ch) && ch != string.Empty);
			}
			return true;
		}

		/// <summary>
		/// Outside the list modes, each chunk alone becomes the label. In the list modes a word
		/// chunk tries the longest phrase first and shrinks one chunk at a time until
		/// GetBestSymbolRef finds a symbol. For "ice"," ","cream"," ","cone","." the candidate ends
		/// at "cone", index 4. If only "ice cream" matches, label is "ice cream" and idx becomes 3.
		/// Only Build mode passes the MediaManager.
		/// </summary>
		private void FindLongestSymbolateMatch(
			List<TextFormatPair> pairs,
			ref int idx,
			out string label,
			out SymbolReference symbolRef)
		{
			if (SymbolateWhat != SymbolateWordType.WordsOnList && SymbolateWhat != SymbolateWordType.WordsNotOnList)
			{
				// idx++ consumes exactly one chunk.
				label = pairs[idx++].Text;
				if (this.Mode == ModeType.Build)
				{
					symbolRef = LWDataManager.GetBestSymbolRef(label, this.SymbolateWhat, null, this.MainWindow.MediaManager);

				}
				else
				{
					symbolRef = LWDataManager.GetBestSymbolRef(label, this.SymbolateWhat, null, null);
				}

				return;
			}

			if (idx >= pairs.Count)
			{
				label = null;
				symbolRef = null;
				return;
			}

			// Non-word chunks pass through as plain text with no symbol.
			if (!pairs[idx].IsWord)
			{
				label = pairs[idx++].Text;
				symbolRef = null;
				return;
			}

			int endWordBreakIdx = -1;
			for (int i = idx; i < pairs.Count; i++)
			{
				if (pairs[i].HasPunc) { endWordBreakIdx = i; break; }
			}
			// Without punctuation, the candidate may run to the last chunk. It is then trimmed
			// back so that it ends on a word.
			if (endWordBreakIdx < 0) { endWordBreakIdx = pairs.Count-1; }
			while (endWordBreakIdx > idx && !pairs[endWordBreakIdx].IsWord) { endWordBreakIdx--; }

			for (int i = endWordBreakIdx; i >= idx; i--)
			{
				string newLabel = this.BuildLabelFromTextPairs(pairs, idx, i);
				if (this.Mode == ModeType.Build)
				{
					symbolRef = LWDataManager.GetBestSymbolRef(newLabel, this.SymbolateWhat, this.SymbolateWords, this.MainWindow.MediaManager);
				}
				else
				{
					symbolRef = LWDataManager.GetBestSymbolRef(newLabel, this.SymbolateWhat, this.SymbolateWords, null);
				}
				if (symbolRef != null)
				{
					idx = i + 1;
					label = newLabel;
					return;
				}
			}

			// Nothing matched, so the single word is used without a symbol.
			symbolRef = null;
			label = pairs[idx++].Text;
		}

		/// <summary>
		/// Joins the word chunks from si to ei, writes each non-word chunk as one space, and stops
		/// at the first chunk with punctuation. For example, "ice", "  ", "cream" gives "ice
		/// cream".
		/// </summary>
		string BuildLabelFromTextPairs(List<TextFormatPair> pairs, int si, int ei)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = si; i <= ei; i++)
			{
				if (pairs[i].HasPunc) { break; }
				if (pairs[i].IsWord) { sb.Append(pairs[i].Text); }
				else { sb.Append(" "); }
			}
			return sb.ToString();
		}

		/// <summary>
		/// The format's markup comes first, so the button keeps the formatting of its source chunk.
		/// </summary>
		string EncodeSymbolButton(TextFormatting format, string label, SymbolReference symbolRef)
		{
			return format.GetMarkup(null) + SymButtonChunk.EncodeMarkup(label, symbolRef);
		}
	}
}
