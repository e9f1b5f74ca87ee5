/*
 * Handles the message window's chunk-level behavior: text-to-speech highlight callbacks, mouse and
 * right-click handling for slot, speech-style and symbol-button chunks, slot markup resolution,
 * background spell checking, autocapitalization and prediction updates, chat mode, and saving and
 * restoring window state. Speech bookmarks arrive at HighlightCallback, which moves
 * _currentWordPos and _currentWordEnd forward one word per low-level bookmark and rebuilds
 * _highlights until the end bookmark calls CleanupAfterHighlight. Editing actions go through
 * UpdateSpelling, which maintains the shared _misspellings list that FindMisspelling and
 * ProcessMisspelling later read on mouse up. A paragraph index plus offset is how the caret and
 * selection are carried across clears, reinsertion and code execution.
 */
using PelteMex.AppManager;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using PelteMex.Themes;
using ProjectSys;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;


namespace PelteMex.Atom
{
    public partial class MessageWindow : AtomOpen, IThemeable, IAtomSymbolatable, IWeakMessageHandler<UserSettingsChangedMessage>,
                                 IOnScreenKeyboardInput
    {
        #region Callbacks
        /// <summary>
        /// Receives speech bookmark events in three phases: Start resets word tracking, each
        /// LowLevel event advances one word and redraws its highlight, and End clears symbol
        /// highlighting and restores the editor. Nothing happens once the window has no text
        /// content.
        /// </summary>
        private void HighlightCallback(TTSBookmarkCallbackType type, string bookmark, TTSBookmarkInfo info)
        {
            if (_textContent == null)
                return;

            if (type == TTSBookmarkCallbackType.Start)
            {
                // Snaps to the start of the word containing the position where speaking began, so
                // the first low-level bookmark highlights that word.
                _currentWordPos = _textContent.MoveToStartOfWord(_highlightStartPosition, true);
                _currentWordEnd = null;
                _symbolChunk = null;
            }
            else if (type == TTSBookmarkCallbackType.LowLevel)
            {
                // Also creates _highlights on the first bookmark, which AddToHighlights relies on
                // because it adds without a null check.
                ClearHighlights();

                // A recorded word end means the previous bookmark already highlighted a word, so
                // tracking steps past it before searching for the next word start.
                if (_currentWordEnd != null)
                {
                    _currentWordPos = _textContent.NextPosition(_currentWordEnd);
                    _currentWordEnd = null;
                }

                if (_currentWordPos == null)
                    return;

                _currentWordPos = _textContent.MoveToStartOfWord(_currentWordPos, true);

                if (_currentWordPos != null)
                {
                    TextPosition wordPos;

                    // The highlight style chosen by the speech engine decides what gets marked:
                    // the word alone, its whole sentence, the sentence plus the word in a second
                    // style, or the symbol button under the word.
                    if (info.Type == TTSHighlightType.PosRange)
                    {
                        wordPos = _currentWordPos;
                        if ((_currentWordEnd = _textContent.FindWordEnd(wordPos, true)) == null)
                            return;

                        ScrollToPosition(wordPos);
                        AddToHighlights(wordPos, _currentWordEnd, info.Style1, info.Color1);
                        // Stored one position past the word end, so the next bookmark's
                        // NextPosition step moves further along before snapping to the next word
                        // start.
                        _currentWordEnd = _textContent.NextPosition(_currentWordEnd);
                    }
                    else if (info.Type == TTSHighlightType.Sentence)
                    {
                        ScrollToPosition(_currentWordPos);
                        // The whole sentence is highlighted, but only the word end is remembered,
                        // so the next bookmark still advances by a single word within that
                        // sentence.
                        _textContent.SentenceBoundaryFromPosition(_currentWordPos, out var startPos, out var endPos);
                        AddToHighlights(startPos, endPos, info.Style1, info.Color1);
                        _currentWordEnd = _textContent.FindWordEnd(_currentWordPos, true);
                    }
                    else if (info.Type == TTSHighlightType.TwoRangeSentence)
                    {
                        ScrollToPosition(_currentWordPos);
                        _textContent.SentenceBoundaryFromPosition(_currentWordPos, out var preSentenceStart, out var preSentenceEnd);
                        if (preSentenceStart != null && preSentenceEnd != null)
                        {
                            // The sentence gets the secondary style first and the current word is
                            // added afterwards in the primary style, so the word range follows the
                            // sentence range in the list.
                            AddToHighlights(preSentenceStart, preSentenceEnd, info.Style2, info.Color2);
                        }

                        _currentWordEnd = _textContent.FindWordEnd(_currentWordPos, true);
                        if (_currentWordEnd != null)
                        {
                            AddToHighlights(_currentWordPos, _currentWordEnd, info.Style1, info.Color1);
                        }
                    }
                    else if (info.Type == TTSHighlightType.SymbolButton)
                    {
                        var r = _textContent.ChunkFromPosition(_currentWordPos) as SymButtonChunk;
                        // Only one symbol button stays lit: the previously lit chunk is turned off
                        // when the word has moved to a different chunk or to text that is not a
                        // symbol button.
                        if (_symbolChunk != null && _symbolChunk != r)
                        {
                            _symbolChunk.HighlightSymbol = false;
                        }
                        _symbolChunk = r;
                        if (_symbolChunk != null)
                        {
                            _symbolChunk.HighlightSymbol = true;
                        }
                        _currentWordEnd = _textContent.FindWordEnd(_currentWordPos, true);
                        if (_currentWordEnd != null)
                        {
                            ScrollToPosition(_currentWordPos);
                        }
                    }
                }


                // Forces the repaint to draw the rebuilt highlight ranges even though no edit took
                // place.
                ForceHighlight = true;
                Invalidate();
            }
            else if (type == TTSBookmarkCallbackType.End)
            {
                if (_symbolChunk != null)
                {
                    _symbolChunk.HighlightSymbol = false;
                    _symbolChunk = null;
                }
                CleanupAfterHighlight();
            }
        }

        /// <summary>
        /// Ends a speech highlight pass: clears the selection, discards highlight ranges, moves the
        /// caret to any pending _afterHighlightPos, resumes prediction and refreshes predictions
        /// for the restored caret.
        /// </summary>
        private void CleanupAfterHighlight()
        {
            if (_textContent == null)
                return;

            ClearSelection();
            _highlights = null;
            ForceHighlight = false;

            if (_afterHighlightPos != null)
            {
                // The pending position is consumed once and nulled so a later speech pass does not
                // jump back to it.
                MoveTo(_afterHighlightPos);
                _afterHighlightPos = null;
            }

            if (_mainWindow.ThePredictor != null)
            {
                _mainWindow.ThePredictor.ResumePrediction();
            }

            UpdatePredictors();
            Invalidate();
        }

        /// <summary>
        /// Reuses the existing list when present so repeated bookmarks do not allocate a new list
        /// each time.
        /// </summary>
        public void ClearHighlights()
        {
            if (_highlights == null)
            {
                _highlights = new List<TextHighlightRange>();
            }
            else
            {
                _highlights.Clear();
            }
        }

        public void AddToHighlights(TextPosition startPos, TextPosition endPos,
                                TTSRangeHighlightType hiType, Color color = default)
        {
            _highlights.Add(new TextHighlightRange(hiType, startPos, endPos, color));
        }
        #endregion Callbacks

        /// <summary>
        /// Slot chunks take the caret on mouse down and report the event as handled; every other
        /// chunk returns false and falls through to default handling.
        /// </summary>
        private bool ChunkHandleMouseDown(ContentChunk chunk, TextPosition pos, AtlasCore.Base.Input.MouseEventArgs e)
        {
            if (chunk is SlotButtonChunk || chunk is SlotChunk)
            {
                SafeMoveTo(false, pos);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports dragging as not handled for every chunk.
        /// </summary>
        private bool ChunkHandleMouseDrag(ContentChunk chunk, TextPosition pos, AtlasCore.Base.Input.MouseEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Picks a mouse-up action by chunk kind: a speech-style chunk opens its editor, a text
        /// chunk may trigger spelling handling, and a resizable chunk is selected for resizing.
        /// Returns true when the event was consumed.
        /// </summary>
        private async Task<bool> ChunkHandleMouseUp(ContentChunk chunk, TextPosition pos, AtlasCore.Base.Input.MouseEventArgs e)
        {
            if (chunk is SpeechStyleChunk)
            {
                ClearNext = false;
                var ssChunk = chunk as SpeechStyleChunk;
                using (var dlg = AppMngr.GetSystemDialog<ISpeechStyleEditor>(_mainWindow))
                {
                    dlg.InitializeDialog(ssChunk.TheSpeechStyle as SpeechStyle);

                    // Kept off while the modal editor is awaited and turned back on afterwards.
                    AllowEndEditInPlace = false;
                    var result = await dlg.ShowDlg();
                    AllowEndEditInPlace = true;
                    if (result == DialogReturn.Ok)
                    {
                        var newSS = dlg.CurrentStyle;
                        // A style with no settings is treated as removal, so the chunk is deleted
                        // instead of being reset.
                        if (!newSS.AnyStyles())
                            newSS = null;
                        Paragraph paraAffected = null;
                        int paraOffset = 0;
                        if (newSS != null)
                            _textContent.PositionToParaOffset(CurrentPosition, out paraAffected, out paraOffset);
                        _textContent.ResetSpeechStyles(chunk, chunk.TheSpeechStyle as SpeechStyle, newSS);
                        if (newSS == null)
                        {
                            // The speech-style chunk occupies one position, so selecting from pos
                            // to the next position and deleting removes exactly that chunk.
                            Select(pos, _textContent.NextPosition(pos));
                            DeleteSelection();
                        }
                        else
                        {
                            CurrentPosition = TextContent.ParaOffsetToPosition(paraAffected, paraOffset);
                            // Scrolls so the restored caret is visible, then resets the first
                            // visible line to match.
                            _startLine = MakePositionVisible(_startLine, CurrentPosition);
                            ResetStartLine(_startLine);
                            Invalidate();
                            MarkAsModified();
                        }
                    }
                }
                return true;
            }
            else if (!ReallyInDesignMode() && DoSpellSuggestions() && chunk is TextChunk)
            {
                return await ProcessMisspelling(pos);
            }
            else if (CanResizeChunk(chunk))
            {
                SelectResizeChunk(chunk);
                return true;
            }
            return false;
        }

        private bool CanResizeChunk(ContentChunk chunk)
        {
            return false;
        }

        /// <summary>
        /// Moves the caret to the chunk's first position before marking it as the resize target,
        /// then repaints.
        /// </summary>
        private void SelectResizeChunk(ContentChunk chunk)
        {
            var position = new TextPosition(chunk, 0);
            SafeMoveTo(false, position);
            _textContent.SetResizeChunk(chunk);
            Invalidate();
        }

        /// <summary>
        /// Opens the symbol picker for a symbol button on right click. Returns false for other
        /// chunks, blank labels or labels with no candidate symbols; once the picker is shown it
        /// returns true whether or not a symbol was chosen.
        /// </summary>
        private async Task<bool> ChunkHandleRightClick(ContentChunk chunk, TextPosition pos, AtlasCore.Base.Input.MouseEventArgs e)
        {
            var symPrefs = LWDataManager.EffectiveSymbolatePrefs;
            if (!(chunk is SymButtonChunk sbChunk))
                return false;
            if (string.IsNullOrEmpty(sbChunk.UnicodeText.Text?.Trim()))
                return false;

            var symList = LWDataManager.GetSymbolRefListForSymbolate(sbChunk.UnicodeText.Text, sbChunk.SymbolRef, this.MainWindow.MediaManager);
            if (symList == null || symList.Count == 0)
                return false;

            // The label returned is the original text, so only the symbol can change through this
            // path.
            var (validResult, newLabel, newSymbolRef, newSymbolRefList) = await EditSymbolateButton(sbChunk.UnicodeText.Text, symList);
            if (!validResult)
                return true;

            ReplaceSymButtonChunk(sbChunk, newLabel, newSymbolRef);
            return true; // handled the up in any event
        }

        /// <summary>
        /// Swaps a symbol button for a new one with the given label and symbol while keeping the
        /// caret after it; nothing changes when the button is the last chunk, since there is then
        /// no following position to anchor on.
        /// </summary>
        private void ReplaceSymButtonChunk(SymButtonChunk sbChunk, string newLabel, SymbolReference newSymbolRef)
        {
            var sbStartPos = new TextPosition(sbChunk, 0);
            // We need to know where the Symbol Button chunk ends
            var afterSB = _textContent.NextChunk(sbChunk);
            if (afterSB == null)
                return;
            var afterSBPos = new TextPosition(afterSB, 0);

            // Since the replication will possibly have more chunks, we need a positionMarker to find where we want the current position to be
            _textContent.EmbedPositionMarker(afterSBPos, "SymbolReplace");

            // We don't want to register this as an undo.  Under Undo/Redo you can end up with a weird state
            _mainWindow.PreMsgWndInsert(this, ""); // We want PostMsgWndInsert to restore whatever was there before the SymbolReplace

            // We want to select and delete the old symbol
            Select(sbStartPos, afterSBPos);

            // A symbol reference without a valid symbol is dropped, so the button is inserted with
            // its label only.
            if (newSymbolRef != null && !newSymbolRef.HasValidSymbol)
                newSymbolRef = null;
            // Inserted while the old button is selected, so the new button takes the place of the
            // selected one.
            InsertButton(newLabel, newSymbolRef, null, null);

            // Restore the insertion point
            var newCurPos = _textContent.ExtractPositionMarker("SymbolReplace");
            // When the marker cannot be recovered the caret is left where the insertion put it.
            if (newCurPos != null)
                SafeMoveTo(false, newCurPos);

            _mainWindow.PostMsgWndInsert(this, false, false);
        }

        #region Symbol Button
        /// <summary>
        /// Accepts a symbol button only when its label has at least one word character or digit, so
        /// buttons holding only spaces or punctuation are ignored. Example: a label of "?!" fails,
        /// while "a?" passes on its first character.
        /// </summary>
        private bool IsGoodSymButton(SymButtonChunk chunk)
        {
            if (chunk == null)
                return false;

            if (string.IsNullOrEmpty(chunk.UnicodeText?.Text))
                return false;

            // Make sure it has at least one word character in it
            for (int i = 0; i < chunk.UnicodeText.Length; ++i)
            {
                string c = chunk.CharacterAt(i);
                if (string.IsNullOrEmpty(c))
                    continue;
                // CharacterAt returns a string, and only its first UTF-16 unit is tested for a
                // digit.
                if (LWDataManager.IsWordCharacter(c) || char.IsDigit(c, 0))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Looks at the chunk under the caret and then at the one just before it, so a caret placed
        /// right after a button still finds that button.
        /// </summary>
        private SymButtonChunk SymbolButtonAtPosition()
        {
            SymButtonChunk sbc = _textContent.ChunkFromPosition(CurrentPosition) as SymButtonChunk;
            if (IsGoodSymButton(sbc))
                return sbc;

            var prevPos = _textContent.PrevPosition(CurrentPosition);
            if (prevPos == null)
                return null;
            sbc = _textContent.ChunkFromPosition(prevPos) as SymButtonChunk;
            if (IsGoodSymButton(sbc))
                return sbc;
            return null;
        }

        /// <summary>
        /// Cycles the symbol on the button at the caret through the candidates for its label,
        /// wrapping at both ends. Example with three candidates and the current one at index 2:
        /// forward gives index 0, backward gives index 1.
        /// </summary>
        private void ToggleSymButton(bool isForward)
        {
            var sbc = SymbolButtonAtPosition();
            if (sbc == null)
                return;
            var curSR = sbc.SymbolRef;
            var symrefList = LWDataManager.GetSymbolRefListForSymbolate(sbc.UnicodeText.Text, curSR, this.MainWindow.MediaManager);
            if (symrefList == null || symrefList.Count == 0)
                return;
            // If the current symbol is not in the list, index stays 0 and the first candidate is
            // used.
            var index = 0;
            var curIndex = 0;
            foreach (SymbolReference sr in symrefList)
            {
                if (SymbolIsSame(sr, curSR))
                {
                    if (isForward)
                    {
                        if (curIndex == symrefList.Count - 1)
                            index = 0;
                        else
                            index = curIndex + 1;
                    }
                    else
                    {
                        if (curIndex == 0)
                            index = symrefList.Count - 1;
                        else
                            index = curIndex - 1;
                    }
                    break;
                }
                ++curIndex;
            }
            // Skips the replacement when the chosen candidate equals the current symbol, as
            // happens when the list has a single entry.
            if (!SymbolIsSame(symrefList[index], curSR))
            {
                ReplaceSymButtonChunk(sbc, sbc.UnicodeText.Text, symrefList[index]);
            }
        }

        /// <summary>
        /// Compares symbol identifiers case-insensitively, treating a null reference and a null
        /// identifier as empty, so two unset symbols count as the same.
        /// </summary>
        private bool SymbolIsSame (SymbolReference symbolRef1, SymbolReference symbolRef2)
        {
            var s1 = symbolRef1 == null ? "" : (symbolRef1.Identifier == null ? "" : symbolRef1.Identifier);
            var s2 = symbolRef2 == null ? "" : (symbolRef2.Identifier == null ? "" : symbolRef2.Identifier);
            return string.Equals(s1, s2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Shows the symbol query only when the window is not in Normal mode; in Normal mode, or
        /// when the query is cancelled, it returns false with null values.
        /// </summary>
        private async Task<(bool, string, SymbolReference, List<SymbolReference>)> EditSymbolateButton(string label, List<SymbolReference> symbolRefList)
        {
            if (Mode != ApplicationMode.Normal)
            {
                AllowEndEditInPlace = false;

                var r = await _mainWindow.AppMngr.AppUI.QuerySymbol(label, this.MainWindow.MediaManager);
                AllowEndEditInPlace = true;
                if (r.Result != QueryResult.Cancel)
                {
                    return (true, label, r.SymbolRef, symbolRefList);
                }
            }
            return (false, null, null, null);
        }


        #endregion Symbol Button
        /// <summary>
        /// Returns true whenever pos lies inside a recorded misspelled range; the word is selected
        /// only when the spell checker does not confirm it, and false means the click hit no
        /// misspelling.
        /// </summary>
        private async Task<bool> ProcessMisspelling(TextPosition pos)
        {
            TextPosition startPos, endPos;
            string word = FindMisspelling(pos, out startPos, out endPos);
            if (word != null)
            {
                List<string> suggestions = null;
                if (LWDataManager.SpellCheck?.CheckWordAndSuggest(LWDataManager.ActiveLemmaBoss, word, out suggestions) != true)
                {
                    ClearNext = false;
                    // FindMisspelling returns an end on the last character, so it is stepped
                    // forward again to make the selection cover the whole word.
                    endPos = _textContent.NextPosition(endPos);
                    Select(startPos, endPos);
                    GetSentenceAtPosition(startPos, out var tempPos);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches _misspellings for a range containing pos, with both ends inclusive, and returns
        /// the word text plus bounds; all outputs are null when none matches.
        /// </summary>
        private string FindMisspelling(TextPosition pos, out TextPosition startPos, out TextPosition endPos)
        {
            foreach (TextRange range in _misspellings)
            {
                if (pos >= range.StartPos && pos <= range.EndPos)
                {
                    startPos = range.StartPos;
                    endPos = range.EndPos;
                    // Stored ranges end one position past the word, so the end is stepped back to
                    // the last character before the text is read.
                    endPos = _textContent.PrevPosition(endPos);
                    return GetText(startPos, endPos, GetTextType.Plain, false, false, false);
                }
            }
            startPos = null;
            endPos = null;
            return null;
        }

        #region Slots
        /// <summary>
        /// Opens the slot editor for the slot at the caret or for a one-position selection in
        /// either direction; selections covering more than one position are ignored.
        /// </summary>
        public void EditCurrentSlot()
        {
            TextPosition slotPos;
            if (HasSelection() && _selectionStart < _selectionEnd)
            {
                if (_selectionEnd == _textContent.NextPosition(_selectionStart))
                     slotPos = _selectionStart;
                else
                    return;
            }
            else if (HasSelection())
            {
                if (_selectionStart == _textContent.NextPosition(_selectionEnd))
                    slotPos = _selectionEnd;
                else
                    return;
            }
            else
            {
                slotPos = CurrentPosition;
            }

            var slotChunk = _textContent.ChunkFromPosition(slotPos);
            // Returns when the position is not a slot or slot button, so no other chunk kind can
            // be edited this way.
            if (slotChunk == null || !(slotChunk is SlotChunk || slotChunk is SlotButtonChunk))
                return;
            ClearSelection();
            SafeMoveTo(false, slotPos);
            // Called without a mouse event, so the mouse-up handling runs as if the slot had been
            // clicked.
            ChunkHandleMouseUp(slotChunk, CurrentPosition, null);
        }

        /// <summary>
        /// Rewrites markup so every slot shows its current value, and separately builds plain
        /// spoken text. Slot buttons first become plain slots and paragraph tags are normalized,
        /// then the text is split at slot tags. Example with no symbol: "Hello " followed by a slot
        /// resolving to "Sam" yields textToSpeak "Hello Sam " and returns "Hello " plus the slot
        /// markup.
        /// </summary>
        public static string ResolveEmbeddedSlots (MainWindow mainWindow, string text, SymbolReference symbolRef, bool noSyms, out string textToSpeak)
        {
            textToSpeak = "";
            if (text == null)
                return "";
            text = SubstituteForSlotButtons(mainWindow, text);
            text = DefeatureParagraphTags(text);
            string retVal = "";
            bool prevWasSlotButton = false;
            do
            {
                string nonSlotStuff = TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.Slot, false, ref text);
                if (nonSlotStuff != null && nonSlotStuff.Length > 0)
                {
                    // After a piece of text was wrapped as a symbol button, a space is added
                    // before the next piece in the spoken text.
                    if (prevWasSlotButton)
                    {
                        textToSpeak += " ";
                        prevWasSlotButton = false;
                    }
                    textToSpeak += nonSlotStuff;
                    // Plain text stays plain when there is no symbol to attach, symbols are
                    // disabled, or the piece is only whitespace and punctuation.
                    if (symbolRef == null || noSyms || DontAddSymbolToText(nonSlotStuff))
                        retVal += nonSlotStuff;
                    else
                    {
                        retVal += SymButtonChunk.EncodeMarkup(nonSlotStuff, symbolRef);
                        prevWasSlotButton = true;
                    }
                }
                if (text != null)
                {
                    TextMarkupTag tmt = TextMarkupTag.ParseOne(ref text);
                    SymbolReference newSymref;
                    string newValue = GetNewSlotValue(mainWindow, tmt.SlotName, tmt.StringValue, out newSymref);
                    // Falls back to the value stored in the tag when no new slot value is found.
                    if (newValue == null)
                        newValue = tmt.StringValue;
                    textToSpeak += newValue + " ";
                    if (symbolRef == null || noSyms)
                    {
                        retVal += SlotChunk.EncodeMarkup(tmt.SlotName, newValue);
                    }
                    else
                    {
                        MessageWindow msgWnd = mainWindow.MsgWnd;
                        MpsMediaCacheManager mgr = null;
                        // The media manager is passed to the symbol lookup only when the message
                        // window is in Normal mode.
                        if (msgWnd != null && msgWnd.Mode == ApplicationMode.Normal)
                            mgr = mainWindow.MediaManager;
                        SymbolReference symRef;
                        if (msgWnd != null)
                            symRef = LWDataManager.GetBestSymbolRef(newValue, msgWnd.SymbolateWhat, msgWnd.SymbolateWords, mgr);
                        else
                            symRef = LWDataManager.GetBestSymbolRef(newValue, mgr);

                        // A slot whose value has a matching symbol becomes a slot button;
                        // otherwise it stays a plain slot.
                        if (symRef != null)
                        {
                            retVal += SlotButtonChunk.EncodeMarkup(newValue, symRef, SymbolButtonHeight, tmt.SlotName, newValue);
                        }
                        else
                        {
                            retVal += SlotChunk.EncodeMarkup(tmt.SlotName, newValue);
                        }
                    }
                }
            } while (text != null);
            return retVal;
        }

        /// <summary>
        /// True for null, empty, or text made only of whitespace and punctuation. Example: ", "
        /// gives true and "a." gives false.
        /// </summary>
        private static bool DontAddSymbolToText(string text)
        {
            if (text == null || text.Length == 0)
                return true;
            for (int i = 0; i < text.Length; ++i)
                if (!char.IsWhiteSpace(text[i]) && !char.IsPunctuation(text[i]))
                    return false;
            return true;
        }

        /// <summary>
        /// Replaces every paragraph tag with the fixed "{:p}" token and keeps all other text
        /// unchanged.
        /// </summary>
        private static string DefeatureParagraphTags(string text)
        {
            string retVal = "";
            do
            {
                string nonFeatureStuff = TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.Paragraph, false, ref text);
                if (nonFeatureStuff != null && nonFeatureStuff.Length > 0)
                {
                    retVal += nonFeatureStuff;
                }
                if (text != null)
                {
                    retVal += "{:p}";
                    text = TextMarkupTag.SkipPastTag(text);
                }
            } while (text != null);
            return retVal;
        }

        /// <summary>
        /// Turns every slot button tag into plain slot markup with the same name and value, so
        /// later steps only have to handle one slot form.
        /// </summary>
        private static string SubstituteForSlotButtons(MainWindow mainWindow, string text)
        {
            string retVal = "";
            do
            {
                string nonSlotStuff = TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.SlotButton, false, ref text);
                if (nonSlotStuff != null && nonSlotStuff.Length > 0)
                {
                    retVal += nonSlotStuff;
                }
                if (text != null)
                {
                    TextMarkupTag tmt = TextMarkupTag.ParseOne(ref text);
                    retVal += SlotChunk.EncodeMarkup(tmt.SlotName, tmt.StringValue);
                }
            } while (text != null);
            return retVal;
        }
        #endregion Slots

        #region Codes
        public bool HasCode()
        {
            return _textContent.HasCode();
        }

        /// <summary>
        /// Recomputing means running any embedded code again.
        /// </summary>
        public override void RecomputeCode()
        {
            ExecuteCode();
        }

        /// <summary>
        /// Runs embedded code in the text and then restores the caret and scroll. Does nothing when
        /// there is no content or no code.
        /// </summary>
        public void ExecuteCode()
        {
            if (_textContent == null || !_textContent.HasCode())
                return;

            // The caret is stored as an embedded marker because executing code can rebuild chunks,
            // and the marker moves with the text.
            _textContent.EmbedPositionMarker(_currentPosition, "ResizeCurPosition");

            _textContent.ExecuteCode(out bool textChanged);

            CurrentPosition = _textContent.ExtractPositionMarker("ResizeCurPosition");
            // Passing null makes the visible line range be recomputed from scratch around the
            // restored caret.
            _startLine = MakePositionVisible(null, _currentPosition);
            ResetStartLine(_startLine);
            Invalidate();
        }
        #endregion Codes

        /// <summary>
        /// Keeps _misspellings in step with an editing action. With spelling always off the list is
        /// emptied and nothing is checked; selection changes leave the list untouched.
        /// </summary>
        private void UpdateSpelling(MsgWndActionType action, TextPosition prevPos = null)
        {
            if (SpellMode == MessageWindowSpellMode.AlwaysOff)
            {
                if (_misspellings != null)
                    _misspellings.Clear();
                return;
            }

            switch (action)
            {
                case MsgWndActionType.Clear:
                    _misspellings.Clear();
                    Invalidate();
                    break;
                case MsgWndActionType.Delete:
                    ReevaluateSpellingFrom(null, null);
                    break;
                case MsgWndActionType.InsertText:
                    ReevaluateSpellingFrom(null, null);
                    break;
                case MsgWndActionType.UndoRedo:
                    ReevaluateSpellingFrom(null, null);
                    break;
                case MsgWndActionType.Move:
                    // A move only rechecks the word the caret just left, not the whole visible
                    // text.
                    EvaluateSpellingAfterMove(prevPos);
                    break;
                case MsgWndActionType.Refresh:
                    ReevaluateSpellingFrom(null, null);
                    break;
                case MsgWndActionType.SetSelection:
                case MsgWndActionType.ClearSelection:
                case MsgWndActionType.ExtendSelection:
                    break;
            }
        }

        /// <summary>
        /// Rechecks words from startPos up to endPos, defaulting to the visible lines. A null or
        /// early start clears every recorded misspelling; otherwise only ranges ending at or after
        /// startPos are dropped. Repaints only when the list changed.
        /// </summary>
        private void ReevaluateSpellingFrom(TextPosition startPos, TextPosition endPos)
        {
            bool inval = false;
            TextPosition textStartPos = _startLine.StartPositionOf();
            if (startPos == null || startPos < textStartPos)
            {
                startPos = new TextPosition(textStartPos);
                if (_misspellings.Count > 0)
                {
                    _misspellings.Clear();
                    inval = true;
                }
            }
            else
            {
                // The index advances only when nothing was removed, because RemoveAt shifts the
                // next entry into slot i.
                for (int i = 0; i < _misspellings.Count; )
                {
                    TextPosition endPosSpell = _misspellings[i].EndPos;
                    if (endPosSpell >= startPos)
                    {
                        _misspellings.RemoveAt(i);
                        inval = true;
                    }
                    else
                    {
                        ++i;
                    }
                }
            }

            if (endPos == null)
                endPos = _endLine.EndPositionOf();

            while ((startPos = _textContent.MoveToStartOfWord(startPos, false)) != null)
            {
                if (startPos >= endPos)
                    break;
                TextPosition ePos = _textContent.FindWordEnd(startPos, false);
                if (ePos == null)
                    break;
                if (CheckForMisspelling(startPos, ePos))
                    inval = true;
                // Continues one position past the word end so the next search starts after the
                // current word.
                startPos = _textContent.NextPosition(ePos);
                if (startPos == null)
                    break;
            }
            if (inval)
                Invalidate();
        }

        /// <summary>
        /// Records the word as misspelled when it sits in a text chunk and does not end right
        /// before the caret, which leaves the word still being typed unmarked. The stored range
        /// ends one position past the word.
        /// </summary>
        private bool CheckForMisspelling(TextPosition startPos, TextPosition endWordPos)
        {
            if (_textContent.NextPosition(endWordPos) != CurrentPosition &&  _textContent.ChunkFromPosition(startPos) is TextChunk)
            {
                string word = GetText(startPos, endWordPos, GetTextType.Plain, false, false, false);
                // If SpellCheck is null the comparison with true still holds, so the word is
                // recorded as misspelled.
                if (LWDataManager.SpellCheck?.CheckWord(LWDataManager.ActiveLemmaBoss, word) != true)
                {
                    _misspellings.Add(new TextRange(startPos, _textContent.NextPosition(endWordPos)));
                    return true;
                }
            }
            return false;
        }

        private void EvaluateSpellingAfterMove(TextPosition prevPos)
        {
            foreach (TextRange range in _misspellings)
            {
                if (range.StartPos <= prevPos && range.EndPos >= prevPos)
                {
                    // Previous position is either in the middle or at the end of one of our misspelled ranges
                    // this means that it doesn't need to be checked
                    return;
                }
            }

            // Previous position is neither in the middle nor at the end of a misspelled range
            // It may have broken up a misspelled word with a space
            // so look at the word containing previous position and see if it's misspelled
            TextPosition wordStart, wordEnd;
            // This only adds ranges: a misspelling that no longer applies stays until a full
            // recheck.
            if (_textContent.FindWordAtPosition(prevPos, false, out wordStart, out wordEnd))
            {
                if (CheckForMisspelling(wordStart, wordEnd))
                    Invalidate();
            }
        }

        /// <summary>
        /// With autoprocessing and autocapitalization on, walks backward from the caret over
        /// whitespace and sets _capitalizeNext when it reaches a sentence end or an embedded
        /// object. Example: with "Hi. " before the caret, the space is skipped and the period sets
        /// the flag. Prediction is refreshed in every case.
        /// </summary>
        private void EvaluatePosition(bool afterInsert)
        {
            if (Autoprocessing && Autocapitalize)
            {
                string c;
                TextPosition pos = CurrentPosition;
                _capitalizeNext = false;
                do {
                    c = PrevCharacter(pos);
                    pos = _textContent.PrevPosition(pos);
                    // For an embedded object the check uses that chunk's last character, and an
                    // object with nothing before it also counts as a sentence start.
                    if (IsEmbeddedObject(c))
                    {
                        if (pos == null)
                        {
                            _capitalizeNext = true;
                            break;
                        }
                        c = EndCharOfChunk(pos);
                    }
                    if (IsEmbeddedObject(c) || LWDataManager.IsEndSentenceCharacter(c))
                    {
                        _capitalizeNext = true;
                        break;
                    }
                } while (c != null && LWDataManager.IsWhiteSpace(c));
            }

            UpdatePredictors();
        }

        /// <summary>
        /// Sends the predictor the text from the last sentence end, or the paragraph start, up to
        /// the character before the caret; at a paragraph start an empty string is sent. The media
        /// manager is passed only in Normal mode.
        /// </summary>
        public void UpdatePredictors()
        {
            if (_mainWindow == null || _mainWindow.ThePredictor == null)
                return;

            if (_mainWindow.ThePredictor.DoPrediction)
            {
                if (_textContent == null)
                    return;

                var startPos = _textContent.ParagraphFromPosition(CurrentPosition).StartPositionOf();
                TextPosition prevPos = null;
                if (CurrentPosition == startPos || (prevPos = _textContent.PrevPosition(CurrentPosition)) == null)
                {
                    if (Mode == ApplicationMode.Normal)
                        FireAndForget(_mainWindow.ThePredictor.Predict(string.Empty, _mainWindow.MediaManager));
                    else
                        FireAndForget(_mainWindow.ThePredictor.Predict(string.Empty, null));
                    return;
                }
                // A previous position that fails validation is treated as absent, which sends an
                // empty string.
                if (!_textContent.ValidatePosition(prevPos))
                    prevPos = null;
                string lastWord;
                if (prevPos == null)
                {
                    lastWord = "";
                }
                else
                {
                    var wordStart = new TextPosition(prevPos);
                    // Stops either at the paragraph start or just after a sentence-ending
                    // character, so the text sent may contain several words.
                    while (wordStart != startPos)
                    {
                        string c = PrevCharacter(wordStart);
                        if (LWDataManager.IsEndSentenceCharacter(c))
                            break;
                        wordStart = _textContent.PrevPosition(wordStart);
                    }
                    lastWord = GetText(wordStart, prevPos, GetTextType.Plain, false, false, false);
                }

                if (Mode == ApplicationMode.Normal)
                    FireAndForget(_mainWindow.ThePredictor.Predict(lastWord, _mainWindow.MediaManager));
                else
                    FireAndForget(_mainWindow.ThePredictor.Predict(lastWord, null));
            }
            else if (_mainWindow.Mode != ApplicationMode.Design)
            {
                FireAndForget(_mainWindow.ThePredictor.Predict("", null));
            }
           
        }

        /// <summary>
        /// Gives the last character of the chunk at pos: a tab for tab chunks, the final character
        /// of a slot's value or of a text chunk's text, and an empty string for anything else or
        /// empty content.
        /// </summary>
        string EndCharOfChunk(TextPosition pos)
        {
            ContentChunk chunk = _textContent.ChunkFromPosition(pos);
            if (chunk != null)
            {
                if (chunk is TabChunk)
                    return "\t";
                else if (chunk is SlotChunk)
                {
                    SlotChunk slotChunk = (SlotChunk)chunk;
                    if (slotChunk.Value != null && slotChunk.Value.Length > 0)
                        return new string(slotChunk.Value[slotChunk.Value.Length - 1], 1);
                    return String.Empty;
                }
                else if (chunk is TextChunk)
                {
                    TextChunk tc = (TextChunk)chunk;
                    if (tc.UnicodeText != null && tc.UnicodeText.Length > 0)
                        return tc.CharacterAt(tc.UnicodeText.Length - 1);
                }
            }
            return String.Empty;
        }

        #region Chat Mode

        public event EventHandler OnChatModeChanged;

        /// <summary>
        /// Entering chat mode saves the document markup and caret as paragraph and offset, then
        /// clears the window; leaving clears it, reinserts the saved markup without speaking it and
        /// restores the caret. The flag flips after this work, so InChatMode still shows the old
        /// mode while it runs.
        /// </summary>
        public void ToggleChatMode()
        {
            if (InChatMode)
            {
                Clear();
                if (ChatSavedContent != null)
                {
                    SuppressSpeech = true;
                    InsertText(ChatSavedContent);
                    SuppressSpeech = false;
                    MoveToParaOffset(ChatParaIndex, ChatParaOffset);
                }
            }
            else
            {
                ChatSavedContent = GetText(GetTextType.DocumentMarkup, true, true, true);
                int chatParaIndex, chatParaOffset;
                PositionToParaOffset(CurrentPosition, out chatParaIndex, out chatParaOffset);
                ChatParaIndex = chatParaIndex;
                ChatParaOffset = chatParaOffset;
                Clear();
            }
            InChatMode = !InChatMode;
            // Copied to a local so a handler detaching between the null check and the call cannot
            // cause a null invoke.
            var ev = OnChatModeChanged;
            ev?.Invoke(this, EventArgs.Empty);
            // Clearing undo afterwards keeps edits made in one mode from being undone in the
            // other.
            ClearUndo();
        }
        #endregion Chat Mode

        #region Selecting Slots

        /// <summary>
        /// Scans forward one position at a time from the caret, or from the selection end, and
        /// selects the first slot or slot button as a one-position range. Returns false when none
        /// is found or the slot has no following position.
        /// </summary>
        public bool SelectNextSlot()
        {
            TextPosition nextPt;
            if (HasSelection())
            {
                TextPosition s, e;
                GetOrderedSelection(out s, out e);
                nextPt = _textContent.NextPosition(e);
            }
            else nextPt = _textContent.NextPosition(CurrentPosition);
            while (nextPt != null)
            {
                ContentChunk chunk = _textContent.ChunkFromPosition(nextPt);
                if (chunk == null)
                    break;
                if (chunk is SlotChunk || chunk is SlotButtonChunk)
                {
                    TextPosition nextNextPt = _textContent.NextPosition(nextPt);
                    if (nextNextPt == null)
                        return false;
                    Select(nextPt, nextNextPt);
                    return true;
                }
                nextPt = _textContent.NextPosition(nextPt);
            }
            return false;
        }

        /// <summary>
        /// Mirror of SelectNextSlot that scans backward from the caret or the selection start.
        /// </summary>
        public bool SelectPreviousSlot()
        {
            TextPosition prevPt;
            if (HasSelection())
            {
                TextPosition s, e;
                GetOrderedSelection(out s, out e);
                prevPt = _textContent.PrevPosition(s);
            }
            else prevPt = _textContent.PrevPosition(CurrentPosition);
            while (prevPt != null)
            {
                ContentChunk chunk = _textContent.ChunkFromPosition(prevPt);
                if (chunk == null)
                    break;
                if (chunk is SlotChunk || chunk is SlotButtonChunk)
                {
                    TextPosition nextPt = _textContent.NextPosition(prevPt);
                    if (nextPt == null)
                        return false;
                    Select(prevPt, nextPt);
                    return true;
                }
                prevPt = _textContent.PrevPosition(prevPt);
            }
            return false;
        }
        #endregion Selecting Slots

        #region States
        /// <summary>
        /// Captures content as document markup, the caret and selection as paragraph and offset,
        /// and the chat, file, clipboard, undo and selecting flags. A selection paragraph of -1
        /// means there was no selection.
        /// </summary>
        public MessageWindowState GetState()
        {
            MessageWindowState ws = new MessageWindowState();
            ws.Content = GetText(GetTextType.DocumentMarkup, true, true, true);
            int para, paraOffset;
            PositionToParaOffset(CurrentPosition, out para, out paraOffset);
            ws.CurrentPara = para;
            ws.CurrentParaOffset = paraOffset;
            if (!HasSelection())
            {
                ws.StartSelPara = -1;
                ws.EndSelPara = -1;
            }
            else
            {
                PositionToParaOffset(_selectionStart, out para, out paraOffset);
                ws.StartSelPara = para;
                ws.StartSelParaOffset = paraOffset;
                PositionToParaOffset(_selectionEnd, out para, out paraOffset);
                ws.EndSelPara = para;
                ws.EndSelParaOffset = paraOffset;
            }
            ws.InChatMode = InChatMode;
            ws.ChatSavedContent = ChatSavedContent;
            ws.ChatParaIndex = ChatParaIndex;
            ws.ChatParaOffset = ChatParaOffset;
            ws.ClearNext = ClearNext;
            ws.IsModified = IsModified;
            ws.Filename = Filename;
            ws.ClipboardMarkup = MessageWindow._clipboardMarkup;
            ws.LastSystemClipboard = MessageWindow._lastSystemClipboard;
            // The undo stack is copied, so later edits in the window do not change the snapshot.
            ws.UndoStack = _undoStack.CreateCopy(this);
            ws.IsSelecting = _isSelecting;
            return ws;
        }

        /// <summary>
        /// Rebuilds the window from a snapshot: clears, reinserts the markup without speaking it,
        /// restores caret and selection, then applies the stored flags even when there was no
        /// content.
        /// </summary>
        public void SetState(MessageWindowState state)
        {
            Clear();
            if (state.Content != null)
            {
                SuppressSpeech = true;
                InsertText(state.Content);
                SuppressSpeech = false;
                MoveToParaOffset(state.CurrentPara, state.CurrentParaOffset);
                SetSelectionFromState(state);
            }
            SetStateVariables(state);
        }

        public virtual bool GetsOrSetsState ()
        {
            // State is saved or restored only in the message window edit mode and when
            // _saveInPlayMode is false.
            return EditMode == MessageWindowEditMode.MessageWindow && !_saveInPlayMode;
        }

        /// <summary>
        /// Like SetState but fills a fresh text content directly and places the caret with
        /// SetPositionFromParaOffset instead of the window's own insert and move.
        /// </summary>
        private void SetStateForCopy(MessageWindowState state)
        {
            InitializeTextContent();
            if (state.Content != null)
            {
                bool textChanged;
                _textContent.InsertText(state.Content, null, out textChanged);
                SetPositionFromParaOffset(state.CurrentPara, state.CurrentParaOffset);
                SetSelectionFromState(state);
            }
            SetStateVariables(state);
        }

        /// <summary>
        /// Restores the selection only when both ends resolve to real positions; any missing
        /// paragraph or offset leaves no selection.
        /// </summary>
        private void SetSelectionFromState(MessageWindowState state)
        {
            if (state.StartSelPara < 0 || state.EndSelPara < 0)
                return;
            Paragraph para = _textContent.NthParagraph(state.StartSelPara);
            if (para == null)
                return;
            TextPosition start = TextContent.ParaOffsetToPosition(para, state.StartSelParaOffset);
            if (start == null)
                return;
            para = _textContent.NthParagraph(state.EndSelPara);
            if (para == null)
                return;
            TextPosition end = TextContent.ParaOffsetToPosition(para, state.EndSelParaOffset);
            if (end == null)
                return;
            SetSelection(start, end, true);
        }
        #endregion States
    }
}
