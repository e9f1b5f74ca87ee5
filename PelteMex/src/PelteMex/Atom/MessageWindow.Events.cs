/*
 * Handles a text-editing message window's mouse, wheel and scanning-select input, and drives its
 * caret moves, horizontal and vertical scrolling, spelling refresh, speech with highlighting, and
 * pop-up symbol windows. Mouse events are passed first to an embedded child when editing in place,
 * then to content chunks, and only then to the window's own response (move caret, speak, speak
 * word or show symbol), chosen by ResponseForMode. OnMouseDown sets MouseCapture and OnMouseUp
 * reads it as wasCapture, so some responses run only for a press that began in this window.
 * Opening a symbol window highlights the word and starts a timer, and CloseSymbolWindow undoes
 * both. Text is restored from a page variable on activation and written back on deactivation.
 */
using System;
using System.Drawing;

using CommonRefactor.Base;

using PelteMex.AseCore.Ast;
using PelteMex.AtlasCore.Base;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using ProjectSys;
using PelteMex.Rubicon.Input;
using PelteMex.Themes;

using AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Atom
{
    ///<summary>
    ///  Message window object.
    ///</summary>
    public partial class MessageWindow : AtomOpen, IThemeable, IAtomSymbolatable, IWeakMessageHandler<UserSettingsChangedMessage>, IOnScreenKeyboardInput
    {
        #region MessageWindow data members
        /// <summary>
        /// Moves the caret to pos and scrolls so it stays visible, setting doInvalidate when a
        /// horizontal or vertical scroll happened. Horizontal scrolling applies only to
        /// non-wrapping text. For example, with content width 300, offset 0 and the caret at x
        /// 350.4 with a thin cursor, the offset becomes max(0, 350 - 300 + 2) = 52, so the caret
        /// sits just inside the right edge.
        /// </summary>
        private void SafeMoveToPosition(TextPosition pos, out bool doInvalidate)
        {
            doInvalidate = false;

            if(_noWrap)
            {
                TextPosition posFromStart = (pos != null) ? pos : pos;
                _textContent.PositionToXY(_startLine, posFromStart, out float x, out float _);

                int contentWidth = ContentWidth();

                // Keeps a margin at the right edge one pixel wider than the cursor: 3 with the
                // thick cursor setting, otherwise 2.
                int rightHand = (AppMngr.SettingsCache.MsgWndThickCursor ? 2 : 1) + 1;

                int origStartX = ContentXOffset;

                // A caret left of the visible area scrolls so that it lands on the left edge,
                // rounded to the nearest pixel.
                if(x < ContentXOffset)
                {
                    ContentXOffset = (int)(x + 0.5f);
                }                
                else if(x > ContentXOffset + contentWidth)
                {
                    ContentXOffset = Math.Max(0, (int)(x + 0.5f) - contentWidth + rightHand);
                }
                else if(ContentXOffset > 0) // If the content is scrolled then...
                {
                    _textContent.PositionToXY(_startLine, _textContent.LineFromPosition(posFromStart).EndPositionOf(), out float endX, out float __);

                    if(ContentXOffset + contentWidth > endX)
                    {
                        ContentXOffset = Math.Max(0, (int)(endX + 0.5) - contentWidth + rightHand);
                    }
                }

                // Only a change in the offset forces a repaint. The vertical step below can still
                // set the flag.
                doInvalidate = (origStartX != ContentXOffset);
            }

            CurrentPosition = pos;
            // Vertical scrolling is done by changing the first displayed line. MakePositionVisible
            // returns the start line that brings pos into view.
            TextLine line = MakePositionVisible(_startLine, pos);
            if(line != _startLine)
            {
                ResetStartLine(line);
                doInvalidate = true;
            }
        }

        /// <summary>
        ///   This is an attempt to force the spelling to refresh in limited cases.  Starting with the options window.
        ///   It is probably not needed for most other situations but if some arise, this can be called to fix the issue.
        /// </summary>
        public void RefreshSpelling()
        {
            // Needs both ends of the visible range. With no start or end line there is nothing to
            // re-check, and the call does nothing.
            if(_startLine == null || _endLine == null || _startLine.StartPositionOf() == null || _endLine.EndPositionOf() == null)
            {
                return;
            }

            ReevaluateSpellingFrom(_startLine.StartPositionOf(), _endLine.EndPositionOf());
        }

        /// <summary>
        /// Moves the caret to the end of the paragraph at paraIdx and deletes there with an empty
        /// range. The window repaints and is marked modified even when DeleteText returns null.
        /// </summary>
        public void JoinParagraphs(int paraIdx)
        {
            Paragraph para = _textContent.NthParagraph(paraIdx);
            SafeMoveTo(true, para.EndPositionOf());

            TextPosition newPos;
            bool invalidateFinishWordNeeded;
            // DeleteText can replace _startLine through the ref argument. On success the caret
            // goes to the returned position and the start line is re-applied, so the display
            // follows the edited lines.
            if((newPos = _textContent.DeleteText(CurrentPosition, CurrentPosition, ref _startLine, out invalidateFinishWordNeeded)) != null)
            {
                SafeMoveTo(true, newPos);
                ResetStartLine(_startLine);
            }

            Invalidate();
            MarkAsModified();
        }

        /// <summary>
        /// Splits the content at the caret into a new paragraph, puts the caret at that paragraph's
        /// start, refreshes the start line, repaints and marks the window modified.
        /// </summary>
        public void NewParagraph()
        {
            Paragraph para = _textContent.NewParagraph(CurrentPosition);
            SafeMoveTo(true, para.StartPositionOf());
            ResetStartLine(_startLine);

            Invalidate();
            MarkAsModified();
        }

        /// <summary>
        /// Open and close calls must be paired. RespondToMouseSelection wraps a clear and an insert
        /// between them so the whole replacement is one undo step.
        /// </summary>
        public void OpenUndoFrame()
        {
            _undoStack.OpenFrame(false);
        }

        public void CloseUndoFrame()
        {
            _undoStack.CloseFrame();
        }

        /// <summary>
        /// Discards both the redo and the undo history.
        /// </summary>
        public void ClearUndo()
        {
            _undoStack.ClearRedo();
            _undoStack.ClearUndo();
        }

        #endregion MessageWindow data members

        /// <summary>
        /// Convenience overload for callers that only need the position and not the chunk or its
        /// offsets.
        /// </summary>
        public TextPosition XYToPosition(int x, int y, bool returnClosest)
        {
            ContentChunk chunk;
            float offX, offY;
            return XYToPosition(x, y, returnClosest, out chunk, out offX, out offY);
        }

        /// <summary>
        /// Takes window coordinates, subtracts the client rectangle's origin, and resolves them
        /// against the first displayed line. Callers add ContentXOffset to x first. For example, a
        /// click at (104, 24) with the client area at (4, 4) and an offset of 53 is looked up at
        /// (153, 20).
        /// </summary>
        public TextPosition XYToPosition(int x, int y, bool returnClosest, out ContentChunk chunk, out float offX, out float offY)
        {
            Rectangle rect = ClientRect;
            float clientX = x - rect.X;
            float clientY = y - rect.Y;
            return _textContent.XYToPosition(_startLine, clientX, clientY, returnClosest, out chunk, out offX, out offY);
        }


        /// <summary>
        /// The reverse of XYToPosition: it adds the client origin back and rounds to the nearest
        /// pixel, so 12.6 becomes 13. ContentXOffset is not applied here.
        /// </summary>
        private void PositionToXY(TextPosition pos, out int x, out int y)
        {
            Rectangle rect = ClientRect;

            _textContent.PositionToXY(_startLine, pos, out float fx, out float fy);
            fx += rect.X;
            fy += rect.Y;
            x = (int)(fx + 0.5f);
            y = (int)(fy + 0.5f);
        }


        /// <summary>
        /// Reports the full extent of the chunk containing pos, truncated to whole pixels. The out
        /// parameters come in the order height, then width.
        /// </summary>
        private void PositionToDimensions(TextPosition pos, out int height, out int width)
        {
            float fwidth, fheight;
            pos.Content.GetFullExtent(out fwidth, out fheight);
            width = (int)fwidth;
            height = (int)fheight;
        }


        /// <summary>
        /// A positive inSoManyLines is checked first, and more lines than that fails without
        /// measuring. Zero or a negative value skips the line check. Otherwise the content's full
        /// width and height must both fit the bounding box. For example, a limit of 3 with 5 lines
        /// returns false at once.
        /// </summary>
        public override bool DoesTheTextFit(int inSoManyLines)
        {
            bool isFit = true;

            if(inSoManyLines > 0 && _textContent.GetTotalLines() > inSoManyLines)
            {
                isFit = false;
            }
            else
            {
                _textContent.GetFullExtent(out float maxWidth, out float totalHeight);

                isFit = (maxWidth <= _boundingBox.Width && totalHeight <= _boundingBox.Height);
            }

            return isFit;
        }

        #region event handlers Overrides
        /// <summary>
        /// Outside design mode a selectable window always shows the I-beam, whatever point p is.
        /// Every other case is left to the base class.
        /// </summary>
        public override void ClientCursor(Point p, bool bInDesignMode, ref AtomCursor cursor, ref bool bInEditableArea)
        {
            if(!bInDesignMode && Selectable)
            {
                cursor = AtomCursors.IBeam;
                return;
            }

            base.ClientCursor(p, bInDesignMode, ref cursor, ref bInEditableArea);
        }

        /// <summary>
        /// Closes any open symbol pop-up first, so a new press never leaves a stale symbol window
        /// or its highlight on screen.
        /// </summary>
        public override void OnMouseDown(MouseEventArgs e)
        {
            CloseSymbolWindow();

            if(RouteMouseToChild(ref e, out Atom hitChild))
            {
                hitChild.OnMouseDown(e);
                return;
            }

            // Capture is set before any further check. OnMouseUp reads it as wasCapture and clears
            // it.
            MouseCapture = true;

            // A left press on a resize handle of a resizable chunk starts a resize in client
            // coordinates and skips caret handling. OnMouseMove and OnMouseUp then continue the
            // resize.
            if(e.Button == MouseButtons.Left && _textContent.HasResizingChunk && _textContent.BeginResizing(e.X - ClientRect.X, e.Y - ClientRect.Y, _startLine))
            {
                return;
            }

            // Only the move-cursor, speak-word and show-symbol responses place the caret on press.
            // The later speak-word and show-symbol handling depends on CurrentPosition being set
            // here.
            if(IsMoveCursorResponse(ResponseForMode))
            {
                ClearSelection();

                int mouseX = e.X + ContentXOffset;
                TextPosition pos = XYToPosition(mouseX, e.Y, true, out ContentChunk chunk, out float x, out float y);
                // The chunk under the mouse gets the first chance to use the press. Shift extends
                // the selection to the clicked point, and any other press moves the caret there.
                bool handled = chunk != null && ChunkHandleMouseDown(chunk, pos, e);

                if(!handled)
                {
                    if((KeyState.ModifierKeys & Keys.Shift) == Keys.Shift)
                    {
                        ExtendSelection(pos);
                    }
                    else
                    {
                        SafeMoveTo(false, pos);
                    }

                    _mainWindow.ShowCaret(this);
                }
            }
        }

        /// <summary>
        /// Lists the responses that move the caret on mouse down and extend the selection on drag.
        /// The plain Speak response is not one of them.
        /// </summary>
        private static bool IsMoveCursorResponse(MsgWndResponse response)
        {
            return (response == MsgWndResponse.MoveCursor || response == MsgWndResponse.SpeakWord || response == MsgWndResponse.ShowSymbol);
        }

        /// <summary>
        /// Child atoms get mouse input only while editing in place. The first child whose box
        /// contains the point wins, and e is replaced through ref with coordinates local to that
        /// child. For example, a click at (60, 25) over a child at (50, 20) is passed on as (10,
        /// 5).
        /// </summary>
        private bool RouteMouseToChild(ref MouseEventArgs e, out Atom hitChild)
        {
            if(!_editingInPlace)
            {
                hitChild = null;
                return false;
            }

            var pt = new Point(e.X, e.Y);
            foreach(Atom child in Children)
            {
                if(child.ContainsParentPoint(pt))
                {
                    e = new MouseEventArgs(e.Button, e.Clicks, e.X - child.BoundingBox.X, e.Y - child.BoundingBox.Y, e.Delta);
                    hitChild = child;
                    return true;
                }
            }

            hitChild = null;
            return false;
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            // An active resize takes every move until the button is released, ahead of child
            // routing.
            if(_textContent.CurrentlyResizing)
            {
                _textContent.UpdateResizing(e.X - ClientRect.X, e.Y - ClientRect.Y);
            }
            else if(RouteMouseToChild(ref e, out Atom hitChild))
            {
                Cursor = AtomCursors.Arrow;

                hitChild.OnMouseMove(e);
            }
            else
            {
                Cursor = AtomCursors.IBeam;

                // When hovering with no button pressed, the cursor shows the resize shape for
                // whatever handle lies under the mouse. A non-handle area can also come back,
                // since the I-beam set above is overwritten.
                if(e.Button == 0 && _textContent.HasResizingChunk)
                {
                    Cursor = _textContent.ResizeCursorFromXY(_startLine, e.X - ClientRect.X, e.Y - ClientRect.Y);
                    return;
                }

                if(e.Button != MouseButtons.Left)
                {
                    return;
                }

                if(!IsMoveCursorResponse(ResponseForMode))
                {
                    return;
                }

                int mouseX = e.X + ContentXOffset;

                // Dragging below the window extends the selection into the line after the last
                // visible one, at the mouse's x relative to that line. Repeated moves keep pushing
                // the selection down.
                if(e.Y > BoundingBox.Height) // If below the window then...
                {
                    TextLine nextLine = _textContent.NextLine(_endLine);

                    if(nextLine != null) // If there is a next line then...
                    {
                        mouseX -= ClientRect.X;
                        TextPosition extendPos = nextLine.PosFromX(mouseX, true, out var chunk, out var fPosOffsetX);
                        ExtendSelection(extendPos);
                    }
                }
                else if(e.Y < 0) // If above the window then...
                {
                    // Dragging above the window works the same way upward, using the line before
                    // the first visible one.
                    TextLine prevLine = _textContent.PrevLine(_startLine);

                    if(prevLine != null) // If there is a previous line then...
                    {
                        mouseX -= ClientRect.X;
                        TextPosition extendPos = prevLine.PosFromX(mouseX, true, out var chunk, out var fPosOffsetX);
                        ExtendSelection(extendPos);
                    }
                }
                else
                {
                    // Inside the window a chunk can take over the drag. Otherwise the selection
                    // grows to the point under the mouse.
                    TextPosition extendPos = XYToPosition(mouseX, e.Y, true, out var chunk, out float x, out float y);

                    if(chunk == null || !ChunkHandleMouseDrag(chunk, extendPos, e))
                    {
                        ExtendSelection(extendPos);
                    }
                }
            }
        }

        /// <summary>
        /// An async void handler: the Selected or RightSelected script event fires only after the
        /// awaited response finishes, and only in execution mode.
        /// </summary>
        public override async void OnMouseUp(MouseEventArgs e)
        {
            // Releasing after a resize ends it and drops capture, with no selection response.
            if(_textContent.CurrentlyResizing)
            {
                EndResizing();
                MouseCapture = false;
                return;
            }

            if(RouteMouseToChild(ref e, out Atom hitChild))
            {
                hitChild.OnMouseUp(e);
                return;
            }

            // The capture state must be read before it is cleared. RespondToMouseSelection uses it
            // to tell a press that began in this window from a bare release.
            bool wasCapture = MouseCapture;
            MouseCapture = false;

            if(e.Button == MouseButtons.Left)
            {
                await RespondToMouseSelection(e, wasCapture);
                if(Mode == ApplicationMode.Execution)
                {
                    HandleEvent(ScriptEventType.Selected);
                }
            }
            else if(e.Button == MouseButtons.Right)
            {
                await RespondToRightMouseSelection(e);
                if(Mode == ApplicationMode.Execution)
                {
                    HandleEvent(ScriptEventType.RightSelected);
                }
            }
        }

        /// <summary>
        /// Persistent text is loaded before the base activation runs and saved before the base
        /// deactivation runs.
        /// </summary>
        public override void OnActivate(bool bActivate)
        {
            if(bActivate)
            {
                TryLoadPersistentText();
            }
            else
            {
                TrySavePersistentText();
            }

            base.OnActivate(bActivate);
        }

        /// <summary>
        /// Restores the saved text only when play-mode saving is on, the page record has variables,
        /// and the stored value is a non-empty string. Any other value leaves the content
        /// unchanged.
        /// </summary>
        private void TryLoadPersistentText()
        {
            if(_saveInPlayMode)
            {
                Page page = PageOf();

                if(page != null && page.PageRecord != null && page.PageRecord.HasVariables)
                {
                    string key = PersistenceVariableName;

                    // grab the string save for this instance here
                    AseVarRef vr = page.PageRecord.VariableStore.GetVariable(key);
                    if(vr != null && vr.Var != null && vr.Var.Value is string restorable && !string.IsNullOrEmpty(restorable))
                    {
                        // The content is cleared before inserting so the restored text replaces
                        // the current text. Speech is muted during the insert so the restore is
                        // not read aloud.
                        Clear();
                        SuppressSpeech = true;
                        InsertText(restorable);
                        SuppressSpeech = false;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the full document markup under the same variable name used for loading. An
        /// existing variable is overwritten, and a new one is created with the SaveToUser flag.
        /// Unlike loading, saving only needs the variable store to exist, not to hold variables
        /// already.
        /// </summary>
        private void TrySavePersistentText()
        {
            if(_saveInPlayMode)
            {
                Page page = PageOf();
                if(page != null && page.PageRecord != null && page.PageRecord.VariableStore != null)
                {
                    string saveAs = GetText(GetTextType.DocumentMarkup, true, true, true);
                    string key = PersistenceVariableName;
                    AseSingleVar sv = new AseSingleVar(saveAs);

                    if(page.PageRecord.VariableStore.HasVariable(key))
                    {
                        // var table has a var with same name already; update it with new value
                        page.PageRecord.VariableStore.SetVariable(key, sv);
                    }
                    else
                    {
                        // else the given variable was not found in the var table; add it
                        MpsVariable mv = new MpsVariable(key, sv, MpsVarFlags.SaveToUser);
                        page.PageRecord.VariableStore.AddVariable(mv);
                    }
                }
            }
        }

        /// <summary>
        /// When a resize chunk exists, the caret moves to the position returned by ending the
        /// resize and the start line is re-applied. The same chunk is then set again as the resize
        /// chunk. The window repaints in every case.
        /// </summary>
        private void EndResizing()
        {
            ContentChunk chunk = _textContent.GetResizeChunk();

            if(chunk != null)
            {
                TextPosition pos = _textContent.EndResizing(CurrentPosition, false);
                SafeMoveTo(true, pos);
                ResetStartLine(_startLine);
                _textContent.SetResizeChunk(chunk);
            }

            Invalidate();
        }
        #endregion event handlers

        #region Drag and Drop

        /// <summary>
        /// A null atom is rejected with false. Otherwise the caret moves to the drop point and the
        /// atom is inserted there.
        /// </summary>
        public override bool InsertAtPos(Atom atom, AtomInsertPos p, AtomOpen origParent)
        {
            if(atom == null)
            {
                return false;
            }

            MoveToXY(p.X, p.Y);
            InsertAtom(atom);
            return true;
        }

        #endregion Drag and Drop

        #region Mouse Event Helpers
        /// <summary>
        /// Spelling suggestions are offered only in the ShowAndSuggest spelling mode.
        /// </summary>
        private bool DoSpellSuggestions()
        {
            return (SpellMode == MessageWindowSpellMode.ShowAndSuggest);
        }

        /// <summary>
        /// Right-clicking a text chunk in suggestion mode first tries the misspelling handler at
        /// the clicked position. When that is not tried or returns false, the chunk's right-click
        /// handling runs instead.
        /// </summary>
        public async System.Threading.Tasks.Task RespondToRightMouseSelection(MouseEventArgs e)
        {
            int mouseX = e.X + ContentXOffset;
            TextPosition pos = XYToPosition(mouseX, e.Y, true, out var chunk, out float x, out float y);

            // The code below allows for right-clicks on misspelled text to
            // bring up the spell suggestions window.
            bool handled = DoSpellSuggestions() && chunk is TextChunk;

            if(handled)
            {
                handled = await ProcessMisspelling(pos);
            }

            if(!handled)
            {
                await ChunkHandleRightClick(chunk, pos, e);
            }
        }

        /// <summary>
        /// Child atoms get the double-click first. Then the chunk under the mouse is offered it
        /// through ChunkHandleRightClick. Only if that declines, the window is in move-cursor
        /// response and it has focus is the clicked word selected.
        /// </summary>
        public override async void OnMouseDoubleClick(MouseEventArgs e)
        {
            if(RouteMouseToChild(ref e, out Atom hitChild))
            {
                hitChild.OnMouseDoubleClick(e);
                return;
            }

            int mouseX = e.X + ContentXOffset;
            TextPosition pos = XYToPosition(mouseX, e.Y, true, out ContentChunk chunk, out float x, out float y);

            if(!await ChunkHandleRightClick(chunk, pos, e))
            {
                if(ResponseForMode == MsgWndResponse.MoveCursor && HasFocus)
                {
                    ClearSelection();

                    SafeMoveTo(false, pos);
                    SelectWord();
                }
            }
        }

        /// <summary>
        /// A positive delta scrolls up and a negative one scrolls down, by a line or a page
        /// depending on ScrollMode. A zero delta does nothing.
        /// </summary>
        public override void OnMouseWheel(MouseEventArgs e)
        {
            if(e.Delta > 0)
            {
                if(ScrollMode == MessageWindowScrollMode.Line)
                {
                    ScrollToLine(_textContent.PrevLine(_startLine));
                }
                else
                {
                    PageUp();
                }
            }
            else if(e.Delta < 0)
            {
                // Scrolling down stops once the last line is visible. Scrolling up has no matching
                // check here.
                if(_endLine == _textContent.GetLastLine())
                {
                    return; // we're at the bottom of the TC so don't do anything
                }

                if(ScrollMode == MessageWindowScrollMode.Line)
                {
                    ScrollToLine(_textContent.NextLine(_startLine));
                }
                else
                {
                    PageDown();
                }
            }
        }
        #endregion Mouse Event Helpers

        #region In PLAY Event Handling

        /// <summary>
        /// Scanning input handles the select itself. Other input methods, or any system dialog, go
        /// to the base class for both down and up. In scanning mode the up event is ignored.
        /// </summary>
        public override async void OnSelect(OnSelectType type, Atom selected, int id, MouseEventArgs e)
        {
            if(type == OnSelectType.Down)
            {
                if(MainWindowHost.InputType != InputMethodType.Scanning || _mainWindow.InSystemDialog())
                {
                    base.OnSelect(type, selected, id, e);
                    return;
                }

                // A select while speech (not an audio cue) is playing only stops the speech, so
                // one switch press silences and the next one acts.
                if(this.MainWindow.SoundManager.IsPlaying() && !this.MainWindow.SoundManager.IsPlayingAudioCue())
                {
                    this.MainWindow.SoundManager.Halt();
                }
                else if(id >= 0x7d0)  // This used to be zero but that would fire mouse-down events when the operator's
                {                      // SD switch was opened/closed. So -2000 is to guard against that.
                    // Ids from 2000 upward pick a misspelling by index id minus 2000. For example,
                    // id 2003 processes the fourth misspelling.
                    await ProcessNthMisspelling(id - 0x7d0);
                }
                else
                {
                    await RespondToMouseSelection(e, true);

                    if(Mode == ApplicationMode.Execution)
                    {
                        HandleEvent(ScriptEventType.Selected);
                    }
                }
            }
            else if(type == OnSelectType.Up)
            {
                if(MainWindowHost.InputType != InputMethodType.Scanning || _mainWindow.InSystemDialog())
                {
                    base.OnSelect(type, selected, id, e);
                }
            }
        }

        private async System.Threading.Tasks.Task ProcessNthMisspelling(int nth)
        {
            // Out-of-range indices do nothing. For example, with three misspellings an nth of 3
            // returns at once.
            if(nth < 0 || _misspellings == null || _misspellings.Count <= nth)
            {
                return;
            }

            TextRange range = _misspellings[nth];
            await ProcessMisspelling(range.StartPos);
        }

        /// <summary>
        /// Design mode always acts as MoveCursor, so the window can be edited there whatever
        /// response is configured.
        /// </summary>
        private MsgWndResponse ResponseForMode => (Mode == ApplicationMode.Design) ? MsgWndResponse.MoveCursor : _responseType;

        // special handling of the mouse selection manner for supporting chunks
        private async System.Threading.Tasks.Task RespondToMouseSelection(MouseEventArgs e, bool wasCapture)
        {
            ContentChunk chunk = null;
            switch(ResponseForMode)
            {
            case MsgWndResponse.Speak:
                {
                    // With the Speak response, a click during speech stops it. Otherwise, only for
                    // a press that began here, chunks may handle the click, and if none does the
                    // whole content is spoken.
                    if(this.MainWindow.SoundManager.IsPlaying() && !this.MainWindow.SoundManager.IsPlayingAudioCue())
                    {
                        this.MainWindow.SoundManager.Halt();
                    }
                    else if(wasCapture)
                    {
                        (bool, ContentChunk) speakAllHandled = await DoChunkSpecificProcessing(e);
                        if(!speakAllHandled.Item1)
                        {
                            SpeakAll(null);
                        }
                        else
                        {
                            chunk = speakAllHandled.Item2;
                        }
                    }
                    break;
                }
            case MsgWndResponse.MoveCursor:
                {
                    // With the MoveCursor response, if input goes through the keyboard page, the
                    // user edits the current markup in a prompt. A null result is treated as
                    // cancel and changes nothing. Otherwise the content is replaced inside one
                    // undo frame, and TextChanged and AfterSysKeyboard are raised before the frame
                    // closes.
                    this.MainWindow.SoundManager.Halt();
                    if(_mainWindow.UseKeyboardPageForInput(false, true))
                    {
                        string txt = await _mainWindow.KeyboardManager.GetString("Enter String", GetText(GetTextType.DocumentMarkup, true, true, true), true);
                        if(txt != null)
                        {
                            OpenUndoFrame();
                            DoClear();
                            InsertText(txt);

                            if(TextChanged != null)
                            {
                                TextChanged(this);
                            }

                            if(AfterSysKeyboard != null)
                            {
                                AfterSysKeyboard(this);
                            }

                            CloseUndoFrame();
                        }
                    }
                    else if(wasCapture)
                    {
                        (bool, ContentChunk) moveCursorHandled = await DoChunkSpecificProcessing(e);
                        // Without the keyboard page, chunk click handling runs only for presses
                        // that began in this window.
                        chunk = moveCursorHandled.Item2; // We only care if the chunk exists or not, not if it was handled.
                    }
                    break;
                }
            case MsgWndResponse.SpeakWord:
                {
                    // With the SpeakWord response, chunk handling runs whether or not the press
                    // began here. Symbol and slot buttons speak their own text. Any other
                    // unhandled click speaks the word at the caret, which OnMouseDown already
                    // moved to the click point.
                    this.MainWindow.SoundManager.Halt();
                    (bool, ContentChunk) speakWordHandled = await DoChunkSpecificProcessing(e);
                    bool handled = speakWordHandled.Item1;
                    chunk = speakWordHandled.Item2;
                    if(!handled)
                    {
                        if(chunk != null)
                        {
                            if(chunk is SymButtonChunk || chunk is SlotButtonChunk)
                            {
                                string str = chunk.GetText(-1, -1);
                                if(str != null && str.Length > 0)
                                    this.MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, str, false);
                                // This break leaves the switch, so a button chunk is never also
                                // spoken as the word at the caret.
                                break;
                            }
                        }
                        SpeakCurrentWord(false, null);
                    }
                    break;
                }
            case MsgWndResponse.ShowSymbol:
                {
                    // With the ShowSymbol response, the symbol is shown for the caret position set
                    // by OnMouseDown.
                    OpenSymbolWindow(CurrentPosition);
                    break;
                }
            }
        }

        /// <summary>
        /// Replaces any open pop-up, then scrolls pos into view so the screen coordinates computed
        /// later are valid. If no word or symbol is found, nothing is highlighted or shown.
        /// </summary>
        public void OpenSymbolWindow(TextPosition pos)
        {
            CloseSymbolWindow();
            ScrollToPosition(pos);

            if(!WordAndSymbolFromPosition(pos, out TextPosition startPos, out TextPosition endPos, out PelteMex.LWData.SymbolReference symbolRef, out int offy))
            {
                return;
            }


            ClearHighlights();
            // The word is highlighted in yellow, and ForceHighlight keeps it drawn until
            // CloseSymbolWindow clears it.
            AddToHighlights(startPos, endPos, TTSRangeHighlightType.Preemptive, Color.Yellow);
            ForceHighlight = true;
            Invalidate();

            CreateSymbolWindow(symbolRef, startPos, endPos, offy);
        }

        /// <summary>
        /// A symbol button chunk with a valid symbol supplies its own symbol and spans the whole
        /// chunk. Otherwise the word at pos is looked up. offy is SymbolateHgt for any symbol
        /// button chunk, even one that falls back to the word lookup.
        /// </summary>
        private bool WordAndSymbolFromPosition(TextPosition pos, out TextPosition startPos, out TextPosition endPos, out PelteMex.LWData.SymbolReference symbolRef, out int offy)
        {
            offy = 0;

            // If the position is a SymButtonChunk use its own symbol instead of doing a symbol lookup.
            if(_textContent.ChunkFromPosition(pos) is SymButtonChunk symButtonChunk)
            {
                offy = SymbolateHgt;
                if(PelteMex.LWData.SymbolReference.IsValid(symButtonChunk.SymbolRef))
                {
                    startPos = new TextPosition(symButtonChunk, 0);
                    endPos = new TextPosition(symButtonChunk, symButtonChunk.LastIndex());
                    symbolRef = symButtonChunk.SymbolRef;
                    return true;
                }
            }

            if(!_textContent.FindWordAtPosition(pos, true, out startPos, out endPos))
            {
                symbolRef = null;
                return false;
            }

            string word = _textContent.GetText(startPos, endPos);

            // Only execution mode passes the media manager to the lookup. Design mode passes null.
            if(Mode == ApplicationMode.Execution)
            {
                symbolRef = LWDataManager.GetBestSymbolRef(word, this.MainWindow.MediaManager);
            }
            else
            {
                symbolRef = LWDataManager.GetBestSymbolRef(word, null);
            }
            if(symbolRef == null)
            {
                return false;
            }

            return PelteMex.LWData.SymbolReference.IsValid(symbolRef);
        }

        /// <summary>
        /// Anchors the pop-up to the word's span on screen. The far corner is the position just
        /// after the word, or a copy of the word's end when nothing follows.
        /// </summary>
        private void CreateSymbolWindow(PelteMex.LWData.SymbolReference symbolRef, TextPosition startPos, TextPosition endPos, int offy)
        {
            TextPosition followEnd = _textContent.NextPosition(endPos);

            if(followEnd == null)
            {
                followEnd = new TextPosition(endPos);
            }

            PositionToXY(startPos, out int startMsgWindowX1, out int startMsgWindowY1);
            PositionToXY(followEnd, out int startMsgWindowX2, out int startMsgWindowY2);

            int fontHeight = (int)_textContent.LineFromPosition(startPos).GetHeight();

            startMsgWindowY1 += offy;
            startMsgWindowY2 += offy;

            Point topLeftPos = new Point(startMsgWindowX1, startMsgWindowY1);
            Point bottomRightPos = new Point(startMsgWindowX2, startMsgWindowY2);

            // Each corner is converted twice: first from this window's client space, then from the
            // host window to the screen.
            ClientToScreen(ref topLeftPos);
            ClientToScreen(ref bottomRightPos);

            topLeftPos = MainWindowHost.PointToScreen(topLeftPos);
            bottomRightPos = MainWindowHost.PointToScreen(bottomRightPos);

            Rectangle bounds = CreateSymbolWindowRect(topLeftPos, bottomRightPos, fontHeight);

            _symbolWindow = new SmartSym(_mainWindow, bounds, symbolRef, null, SmartSymLayout.SymbolOnly);

            // The timer is created once and reused. Its Elapsed event is raised through the
            // synchronizing object, and with an interval of 2000 ms the pop-up closes about two
            // seconds after each opening.
            if(_symbolWindowTimer == null)
            {
                _symbolWindowTimer = new System.Timers.Timer();
                _symbolWindowTimer.SynchronizingObject = new CommonRefactor.Base.Threading.SynchronizationContextInvoke(_symbolWindowTimer);
                _symbolWindowTimer.Interval = 2000;
                _symbolWindowTimer.Elapsed += new System.Timers.ElapsedEventHandler(_symbolWindowTimer_Tick);
            }

            ShowSymbolWindow?.Invoke(this, new SymbolWindowEventArgs() { atomId = _uniqueId, smartSym = _symbolWindow });

            _symbolWindowTimer.Start();
        }

        /// <summary>
        /// Centres a 130 by 130 box above the word span. For example, a word from x 200 to 240 with
        /// its top at y 300 gives x = 200 + (40 - 130) / 2 = 155 and y = 170.
        /// </summary>
        private Rectangle CreateSymbolWindowRect(Point start, Point end, int textHeight)
        {
            int SYMBOL_WIDTH = 130;
            int SYMBOL_HEIGHT = 130;

            int x = start.X + ((end.X - start.X - SYMBOL_WIDTH) / 2);
            int y = start.Y - SYMBOL_HEIGHT;

            // fudge positions if necessary to make sure the symbol is displayed on the window.
            Rectangle mainRect = _mainWindow.ClientRect;

            // If the box would start above the main window, it goes below the text line instead,
            // at start.Y plus the line height.
            if(y < mainRect.Y)
            {
                y = start.Y + textHeight;
            }

            if(x < mainRect.X)
            {
                x = mainRect.X;
            }

            // This check compares the box's left edge with the main window's right edge. When the
            // edge is passed, the box is moved so it ends at that edge.
            if(x > mainRect.X + mainRect.Width)
            {
                x = (mainRect.X + mainRect.Width) - SYMBOL_WIDTH;
            }

            return new Rectangle(x, y, SYMBOL_WIDTH, SYMBOL_HEIGHT);
        }

        private void _symbolWindowTimer_Tick(object sender, EventArgs e)
        {
            CloseSymbolWindow();
        }

        /// <summary>
        /// Can be called with nothing open. It clears ForceHighlight, stops the timer and raises
        /// HideSymbolWindow every time, but clears highlights and repaints only when a pop-up
        /// exists.
        /// </summary>
        private void CloseSymbolWindow()
        {
            ForceHighlight = false;
            if(_symbolWindowTimer != null)
            {
                _symbolWindowTimer.Stop();
            }

            if(_symbolWindow != null)
            {
                ClearHighlights();
                _symbolWindow = null;
                Invalidate();
            }

            HideSymbolWindow?.Invoke(this, new SymbolWindowEventArgs() { atomId = _uniqueId});
        }

        /// <summary>
        /// Gives the chunk under the mouse its mouse-up handling. Any selection suppresses this and
        /// returns (false, null). Otherwise the chunk is returned even when it is unhandled, so
        /// callers can check its type.
        /// </summary>
        private async System.Threading.Tasks.Task<(bool, ContentChunk)> DoChunkSpecificProcessing(MouseEventArgs e)
        {
            // If we have a selection, we don't want to do click responses
            if(HasSelection())
            {
                return (false, null);
            }
            int mouseX = e.X + ContentXOffset;
            TextPosition pos = XYToPosition(mouseX, e.Y, true, out ContentChunk chunk, out float x, out float y);

            bool handled = false;
            if(chunk != null)
            {
                handled = await ChunkHandleMouseUp(chunk, pos, e);
            }
            if(handled)
            {
                return (true, chunk);
            }
            return (false, chunk);
        }

        public void SpeakCurrentWord(bool advance, SoundFinishedCallback finishedCallback)
        {
            // The advance target is computed before speaking and used as the position to move to
            // after highlighting.
            TextPosition newPos = advance ? _textContent.MoveForwardWord(CurrentPosition) : null;
            string word = GetWordAtPosition(CurrentPosition, out TextPosition wordStart);

            if(!ValidateSpeakingParams(string.IsNullOrEmpty(word), finishedCallback))
            {
                return;
            }

            SpeakTextAndHighlight(word, wordStart, newPos, finishedCallback);
        }

        /// <summary>
        /// Returns true when speaking can go ahead. On an invalid request the finished callback
        /// still runs, so a caller chaining speech on that callback is not left waiting.
        /// </summary>
        public bool ValidateSpeakingParams(bool invalid_condition, SoundFinishedCallback callback)
        {
            if(invalid_condition && callback != null)
            {
                callback();
            }
            return !invalid_condition;
        }

        public void SpeakSentence(bool advance, SoundFinishedCallback finishedCallback)
        {
            string sentence = GetSentenceAtPosition(CurrentPosition, out TextPosition sentenceStart);

            if(!ValidateSpeakingParams(string.IsNullOrEmpty(sentence), finishedCallback))
            {
                return;
            }

            // Unlike SpeakCurrentWord, the advance position is computed only after the sentence is
            // found to be non-empty.
            TextPosition newPos = advance ? _textContent.MoveForwardSentence(CurrentPosition) : null;
            SpeakTextAndHighlight(sentence, sentenceStart, newPos, finishedCallback);
        }

        public void SpeakParagraph(bool advance, SoundFinishedCallback finishedCallback)
        {
            Paragraph para = _textContent.ParagraphFromPosition(CurrentPosition);
            if(!ValidateSpeakingParams(para == null, finishedCallback))
            {
                return;
            }

            string paraText = _textContent.GetText(para.StartPositionOf(), para.EndPositionOf());
            TextPosition newPos = advance ? _textContent.MoveForwardParagraph(CurrentPosition) : null;
            SpeakTextAndHighlight(paraText, para.StartPositionOf(), newPos, finishedCallback);
        }

        /// <summary>
        /// Speaks the plain selected text with no highlighting and without moving the caret.
        /// </summary>
        public void SpeakSelection(SoundFinishedCallback finishedCallback)
        {
            if(!ValidateSpeakingParams(!HasSelection(), finishedCallback))
            {
                return;
            }

            string selectText = GetSelectedText(GetTextType.Plain, false, false, false);

            this.MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, selectText, false, null, finishedCallback);
        }

        /// <summary>
        /// Speaks the whole content from its start. When speech starts and both ClearAfterSpeech
        /// and Autoprocessing are on, ClearNext is set.
        /// </summary>
        public void SpeakAll(SoundFinishedCallback finishedCallback)
        {            
            string toSpeak = _textContent.GetSpeakingText(null, null);

            if(!ValidateSpeakingParams(string.IsNullOrEmpty(toSpeak), finishedCallback))
            {
                return;
            }            

            if(SpeakTextAndHighlight(toSpeak, _textContent.StartPositionOf(), null, finishedCallback))
            {
                if(ClearAfterSpeech && Autoprocessing)
                {
                    ClearNext = true;
                }
            }
        }

        /// <summary>
        /// Returns false only for empty text, after running the callback. Without highlighting, the
        /// caret jumps to afterHighlightPos straight away if one is given and differs from the
        /// current position. With highlighting, the selection is cleared, prediction is suspended,
        /// and the start position and target are stored for HighlightCallback to use as speech
        /// progresses.
        /// </summary>
        private bool SpeakTextAndHighlight(string text,
                                           TextPosition startPos,
                                           TextPosition afterHighlightPos,
                                           TTSHighlightType hType,
                                           TTSRangeHighlightType highlightStyle1,
                                           Color highlightColor1,
                                           TTSRangeHighlightType highlightStyle2,
                                           Color highlightColor2,
                                           SoundFinishedCallback finishedCallback)
        {
            if(!ValidateSpeakingParams(string.IsNullOrEmpty(text), finishedCallback))
            {
                return false;
            }

            if(hType == TTSHighlightType.None)
            {
                this.MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, text, false, null, finishedCallback);
                if(afterHighlightPos != null && afterHighlightPos != CurrentPosition)
                {
                    SafeMoveTo(false, afterHighlightPos);
                }
            }
            else
            {
                // Clear highlighted text, as well as selections since we're going to highlight text
                ClearSelection();

                // When no advance position is given, the caret stays where it is once highlighting
                // ends.
                _afterHighlightPos = (afterHighlightPos == null) ? CurrentPosition : afterHighlightPos;

                if(_mainWindow.ThePredictor != null)
                {
                    _mainWindow.ThePredictor.SuspendPrediction();
                }

                _highlightStartPosition = startPos;
                var bookmarkInfo = new TTSBookmarkInfo(hType, highlightStyle1, highlightColor1, highlightStyle2, highlightColor2, HighlightCallback);
                this.MainWindow.SoundManager.ProcessAndSpeakText(_mainWindow.MediaManager, text, false, bookmarkInfo, finishedCallback);
            }

            return true;
        }

        /// <summary>
        /// Uses the highlight type, styles and colours from the user settings.
        /// </summary>
        private bool SpeakTextAndHighlight(string text, TextPosition startPos, TextPosition afterHighlightPos, SoundFinishedCallback finishedCallback)
        {
            return SpeakTextAndHighlight(text, startPos, afterHighlightPos,
                                         AppMngr.SettingsCache.TextHighlightType,
                                         AppMngr.SettingsCache.TextHighlightStyle1,
                                         AppMngr.SettingsCache.TextHighlightColor1,
                                         AppMngr.SettingsCache.TextHighlightStyle2,
                                         AppMngr.SettingsCache.TextHighlightColor2, finishedCallback);
        }
        #endregion

        #region Snapshot Helpers

        /// <summary>
        /// Performs the vertical scroll from SafeMoveToPosition without moving the caret or
        /// reporting a repaint.
        /// </summary>
        private void ScrollToPosition(TextPosition pos)
        {
            TextLine line = MakePositionVisible(_startLine, pos);
            if(line != _startLine)
            {
                ResetStartLine(line);
            }
        }
        #endregion Snapshot Helpers
    }
}
