/*
 * Inserts text, symbol buttons, inline images and embedded atoms into the message window, and
 * turns drag-and-drop, key and system-button input into those inserts and into caret moves. Most
 * insert paths take the same steps in order: delete any selection, speak the stem, insert into
 * _textContent at CurrentPosition, move the caret with SafeMoveTo, redraw, register an undo insert
 * and mark the window modified. Many of them are also wrapped in a _mainWindow.PreMsgWndInsert /
 * PostMsgWndInsert pair. The Ctrl accent keys in OnKeyDown only set _accent, and OnKeyPress
 * applies it to the next typed character through the _accentKeys table. InsertText with a
 * SymbolateType resolves embedded slots and then sends the text either to InsertSymbolatedText or
 * to plain DoInsertText.
 */
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using PelteMex.Rubicon.Input;

namespace PelteMex.Atom
{
    public partial class MessageWindow : AtomOpen, PelteMex.Themes.IThemeable, PelteMex.Interfaces.IAtomSymbolatable, PelteMex.LWData.IWeakMessageHandler<PelteMex.LWData.UserSettingsChangedMessage>, IOnScreenKeyboardInput
    {
        #region Inserting text manually

        /// <summary>
        /// First tries to match the whole string to one symbol; on a match it inserts a single
        /// button and stops. Otherwise GetTextChunk consumes the text chunk by chunk through the
        /// ref parameter until it returns false. A chunk holding a newline becomes paragraph
        /// markup, and every other chunk becomes its own button, whose symbol reference may be
        /// null.
        /// </summary>
        private void InsertSymbolatedText(string text)
        {
            // The text is converted before lookup so the symbol match sees the same text that ends
            // up as the button label.
            text = TextContent.MakeASCIIViewableText(text);
            var symbolRef = PelteMex.LWData.LWDataManager.GetBestSymbolRef(text, SymbolateWhat, SymbolateWords, MainWindow.MediaManager);
            if (symbolRef != null)
            {
                if (text.Contains("\n"))
                {
                    // Newlines are stripped only for the whole-text button, so a one-button insert
                    // never carries a line break in its label.
                    text = text.Replace("\n", "");
                }
                InsertButton(text, symbolRef, null, null);
                return;
            }

            string leader;
            bool bPunct;
            while (TextContent.GetTextChunk(ref text, out leader, out bPunct))
            {
                if (leader.Contains("\n"))
                {
                    // Each "\n" is rewritten as the {:p} paragraph tag and inserted through
                    // InsertText, so it goes through DoInsertText with autospacing on.
                    InsertText(leader.Replace("\n", "{:p}"));
                }
                else
                {
                    symbolRef = PelteMex.LWData.LWDataManager.GetBestSymbolRef(leader, SymbolateWhat, SymbolateWords, MainWindow.MediaManager);
                    // The symbol lookup uses the chunk as returned, while the label passes through
                    // ConvertRawText first.
                    InsertButton(TextContent.ConvertRawText(leader), symbolRef, null, null);
                }
            }
        }

        /// <summary>
        /// Static, and edits nothing: it only reports the pairs. It returns one pair for the whole
        /// text when that text matches a symbol. Otherwise it returns one pair per chunk for which
        /// GetTextChunk sets bPunct and which holds no newline, and each pair's symbol reference
        /// may be null. An empty list is turned into null, so callers must check for null rather
        /// than for Count == 0.
        /// </summary>
        public static List<SymbolatedTextPair> GetSymbolatedText(string text, PelteMex.LWData.SymbolateWordType symType, 
            List<string> symWords, MainWindow mainWindow)
        {
            List<SymbolatedTextPair> symbolated = new List<SymbolatedTextPair>();
            var symbolRef = PelteMex.LWData.LWDataManager.GetBestSymbolRef(text, symType, symWords, mainWindow.MediaManager);
            if (symbolRef != null)
            {
                symbolated.Add(new SymbolatedTextPair(text, symbolRef));
                return symbolated;
            }

            string leader;
            bool bPunct;
            while (TextContent.GetTextChunk(ref text, out leader, out bPunct))
            {
                if (bPunct && !leader.Contains("\n"))
                {
                    symbolRef = PelteMex.LWData.LWDataManager.GetBestSymbolRef(leader, symType, symWords, mainWindow.MediaManager);
                    symbolated.Add(new SymbolatedTextPair(leader, symbolRef));
                }
            }

            // For example, if every chunk comes back with bPunct false, nothing is added and the
            // caller gets null.
            return symbolated.Count == 0 ? null : symbolated;
        }

        /// <summary>
        /// Returns before suppressing anything when there is no selection, so the restore calls at
        /// the end are only reached when suppression was actually set. The selection is captured as
        /// text/format pairs, deleted, and then rebuilt piece by piece with explicit formatting
        /// markup.
        /// </summary>
        public void DesymbolateSelection()
        {
            if (!HasSelection()) return;

            // don't attempt to speak
            this.SuppressSpeech = true;
            this.SuppressSpelling();

            // back up the selected text, including paragraphs and formatting
            List<TextFormatPair> formattedText = BuildTextPairsFromSelection();
            
            // remove the selected text
            DeleteSelection();

            if (formattedText != null)
            {
                TextFormatting tf = null;
                // tf holds the previous piece's format and starts as null, so the first piece's
                // markup is built against no earlier format.
                for (int i = 0; i < formattedText.Count; i++)
                {
                    // put all non-contiguous pieces of formatting in their own 
                    //  markup tags
                    string markup = formattedText[i].Format.GetMarkup(tf);
                    tf = formattedText[i].Format;
                    // Each piece gets its own Pre/Post insert notification pair rather than one
                    // pair for the whole rebuild.
                    _mainWindow.PreMsgWndInsert(this, "");
                    // A piece whose text is "\0" stands for a paragraph break in the captured
                    // pairs and is recreated with NewParagraph instead of being inserted as text.
                    if (formattedText[i].Text == "\0")
                    {
                        this.NewParagraph();
                    }
                    else
                    {
                        // Autospacing is off so that reinserting the pieces does not add spaces
                        // that were not in the selection.
                        DoInsertText(markup + formattedText[i].Text, false);
                    }
                    _mainWindow.PostMsgWndInsert(this, false, false);
                }
            }

            this.SuppressSpeech = false;
            this.RestoreSpelling();
        }

        /// <summary>
        /// One undo frame wraps the whole replacement, so a single undo brings back the formatted
        /// selection. The plain text is tidied before it goes back in: runs of spaces collapse to
        /// one space, and a space before . ? ! , ; is removed.
        /// </summary>
        public void RemoveSelectionFormatting()
        {
            if (!HasSelection()) return;

            this.OpenUndoFrame();

            // get the unformatted text and remove the formatting
            string plainText = GetSelectedText(GetTextType.Plain, false, false, false);

            // fix the spaces that used to be in front of punctuation marks
            while (plainText.Contains("  "))
                plainText = plainText.Replace("  ", " ");
            // Example: "Hello  world ." collapses first to "Hello world ." and then becomes "Hello
            // world." here.
            plainText = plainText.Replace(" .", ".");
            plainText = plainText.Replace(" ?", "?");
            plainText = plainText.Replace(" !", "!");
            plainText = plainText.Replace(" ,", ",");
            plainText = plainText.Replace(" ;", ";");

            // replace the selected text with the unformatted version
            bool oldValue = this.SuppressSpeech;
            // The previous SuppressSpeech value is saved and put back rather than forced to false,
            // so a caller that had already suppressed speech stays suppressed.
            this.SuppressSpeech = true;
            // The selection is still active at this point, and DoInsertText deletes it before
            // inserting, so this call replaces the selected text.
            DoInsertText(plainText, false);
            this.SuppressSpeech = oldValue;

            this.CloseUndoFrame();
        }

        /// <summary>
        /// When DontAllowSymbols is set, only the label is inserted as plain text and everything
        /// else is skipped. soundFile and speechText are passed unchanged to InsertSymButton. The
        /// undo entry stores the button as markup encoding both the label and the symbol, so the
        /// button can be recreated from it.
        /// </summary>
        public void InsertButton(string text, PelteMex.LWData.SymbolReference symbolRef, string soundFile, string speechText)
        {
            if (DontAllowSymbols)
            {
                DoInsertText(text, false);
                return;
            }

            if (HasSelection())
            {
                DeleteSelection();
            }

            // ClearNext is one-shot: it is always reset here, but the clear itself runs only when
            // both ClearAfterSpeech and Autoprocessing are on.
            if (ClearNext)
            {
                if (ClearAfterSpeech && Autoprocessing)
                {
                    DoClear();
                }
                ClearNext = false;
            }

            EntrySpeakStem();

            // The undo start is captured before the button goes in, so the undo entry spans from
            // here to newPos.
            MWUndoPosition where = new MWUndoPosition(CurrentPosition);
            // _capitalizeNext is consumed even when the first character is not lowercase. For
            // example "hello" becomes "Hello", while "123" stays as it is but still clears the
            // flag.
            if (Autocapitalize && _capitalizeNext && Autoprocessing)
            {
                _capitalizeNext = false;
                if (!string.IsNullOrEmpty(text) &&
                    char.IsLower(text[0]))
                {
                    //capitalize the first letter
                    string cap = new string(char.ToUpper(text[0]), 1);
                    if (text.Length > 1)
                    {
                        text = cap + text.Substring(1);
                    }
                    else
                    {
                        text = cap;
                    }
                }
            }
            TextPosition newPos = _textContent.InsertSymButton(text, symbolRef,
                _symbolateSymHt, CurrentPosition, 
                soundFile, speechText);
            // The label is spoken after any capitalization, so speech matches what was inserted.
            EntrySpeakText(text);
            SafeMoveTo(false, newPos);
            ResetStartLine(_startLine);
            Invalidate();
            // create a "insert button" UNDO operation
            MWUndoPosition after = new MWUndoPosition(newPos);
            _undoStack.RegisterInsert(SymButtonChunk.EncodeMarkup(text, symbolRef),
                where, after);
            MarkAsModified();
        }

        public void InsertImage(PelteMex.LWData.SymbolReference symRef)
        {
            // -1 for both sizes means "not given", so CalculateImageDimensions falls back to the
            // symbol's native size.
            InsertImage(symRef, -1, -1);
        }

        public void InsertImage(string symbolId)
        {
            // The id string is wrapped in a new SymbolReference with 0 as its second argument and
            // the window's media manager.
            InsertImage(new PelteMex.LWData.SymbolReference(symbolId, 0, this.MainWindow.MediaManager), -1, -1);
        }

        public void InsertImage(string symbolId, int wd, int hgt)
        {
            InsertImage(new PelteMex.LWData.SymbolReference(symbolId, 0, this.MainWindow.MediaManager), wd, hgt);
        }
        
        /// <summary>
        /// A null reference returns before any main-window notification is sent. Sizes are settled
        /// first, and the insert itself is bracketed by PreMsgWndInsert and PostMsgWndInsert.
        /// </summary>
        public void InsertImage(PelteMex.LWData.SymbolReference symbolRef, int wd, int hgt)
        {
            if (symbolRef == null) return;

            CalculateImageDimensions(symbolRef, ref wd, ref hgt);
            
            _mainWindow.PreMsgWndInsert(this, "");
            if (HasSelection())
            {
                DeleteSelection();
            }

            EntrySpeakStem();

            TextPosition newPos = _textContent.InsertInlineImage(symbolRef, wd, hgt, CurrentPosition);
            SafeMoveTo(false, newPos);
            ResetStartLine(_startLine);
            Invalidate();
            // The undo start is taken as the position just before the new caret, so the inserted
            // image counts as one position in the undo range rather than a start captured before
            // the insert.
            TextPosition oldPos = _textContent.PrevPosition(newPos);

            // create a "insert image" UNDO operation
            _undoStack.RegisterInsert(ImageChunk.EncodeMarkup(symbolRef, wd, hgt),
                                      oldPos, newPos);
            MarkAsModified();
            _mainWindow.PostMsgWndInsert(this, false, false);
        }

        /// <summary>
        /// A named position marker is embedded at the caret before the image is added and read back
        /// afterwards, so the caret follows its content if the wraparound insert shifts it. If the
        /// marker is not found, the caret is left where it is.
        /// </summary>
        public void InsertWraparoundImage(PelteMex.LWData.SymbolReference symbolRef, int x, int y, int wd, int hgt)
        {
            this._textContent.EmbedPositionMarker(this.CurrentPosition, "InsertImage");
            this._textContent.InsertWraparoundImage(symbolRef, x, y, wd, hgt);
            TextPosition pos = this._textContent.ExtractPositionMarker("InsertImage");
            if (pos != null)
                this.SafeMoveTo(false, pos);
        }
        
        /// <summary>
        /// A width or height of zero or less is replaced by the native size and capped at
        /// MAX_DROP_IMAGE_SIZE. The result is then scaled down to fit the content area. Finally,
        /// whichever side the caller did not give is recomputed from the other to keep the native
        /// aspect ratio. When both sizes are given, they are only scaled and keep the caller's
        /// proportions.
        /// </summary>
        private void CalculateImageDimensions(PelteMex.LWData.SymbolReference symbolRef, ref int width, ref int height)
        {
            int w = symbolRef.NativeWidth;
            int h = symbolRef.NativeHeight;

            int origWidth = width;
            int origHeight = height;

            if (width <= 0)
            {
                width = w;
                if (width > MAX_DROP_IMAGE_SIZE)
                {
                    width = MAX_DROP_IMAGE_SIZE;
                }
            }

            

            if (height <= 0)
            {
                height = h;
                if (height > MAX_DROP_IMAGE_SIZE)
                {
                    height = MAX_DROP_IMAGE_SIZE;
                }
            }

            float nScale;
            if (NeedToScaleImage(width, height, out nScale))
            {
                width = (int)(width * nScale);
                height = (int)(height * nScale);
            }

            if (origWidth <= 0)
            {
                // Example: native 800x400 called with width -1 and height 200, with nothing capped
                // or scaled, gives width = 200*800/400 = 400, so the result is 400x200.
                width = (int)((float)(height * w) / (float)h);
            }
            else if (origHeight <= 0)
            {
                height = (int)((float)(width * h) / (float)w);
            }
        }
        
        /// <summary>
        /// The usable area is the content maximum less 20 on each axis. If the image fits both, it
        /// returns false with nPercent left at 0. Otherwise it picks the smaller of the two ratios
        /// so that both sides fit after scaling.
        /// </summary>
        private bool NeedToScaleImage(int imageWd, int imageHgt, out float nPercent)
        {
            nPercent = 0.0f;
            
            float maxWd = _textContent.MaxWidth - 20;	// account for resizing "edge"
            float maxHgt = _textContent.MaxHeight - 20;

            if ((imageWd <= maxWd) && (imageHgt <= maxHgt))
            {
                return false;
            }

            float wdScale = maxWd / imageWd;
            float hgtScale = maxHgt / imageHgt;

            // Example: MaxWidth 500 and MaxHeight 400 give limits of 480x380. An image of 960x380
            // gives wdScale 0.5 and hgtScale 1.0, so 0.5 is chosen and the image becomes 480x190.
            if (hgtScale < wdScale)
            {
                nPercent = hgtScale;
            }
            else
            {
                nPercent = wdScale;
            }

            return true;
        }

        public void InsertAtom(Atom atom)
        {
            // The Transliterable capability bit is cleared on the atom before it is embedded; the
            // other capability bits are kept.
            atom.Capabilities &= ~Capability.Transliterable;
            
            _mainWindow.PreMsgWndInsert(this, "");
            if (HasSelection())
            {
                DeleteSelection();
            }
            
            EntrySpeakStem();

            TextPosition newPos = _textContent.InsertInlineAtom(atom, CurrentPosition);
            SafeMoveTo(false, newPos);
            ResetStartLine(_startLine);
            Invalidate();
            // As with images, the undo range runs from the position just before the caret to the
            // caret, and its markup encodes the atom.
            TextPosition oldPos = _textContent.PrevPosition(newPos);

            // create a "insert atom" UNDO operation
            _undoStack.RegisterInsert(AtomChunk.EncodeMarkup(atom), oldPos, newPos);

            MarkAsModified();
            _mainWindow.PostMsgWndInsert(this, false, false);
        }

        /// <summary>
        /// Finds the text chunk that holds the atom and lets the content relayout around it, which
        /// returns the caret position to move to. The base handler runs whether or not a chunk was
        /// found.
        /// </summary>
        public override void AfterOwnedAtomResized(Atom atom)
        {
            ContentChunk chunk = ChunkFromAtom(atom);
            
            if (chunk != null)
            {
                TextPosition tp = _textContent.AfterChunkResize(chunk, CurrentPosition);
                SafeMoveTo(true, tp);
                Invalidate();
            }
            base.AfterOwnedAtomResized(atom);
        }

        /// <summary>
        /// The caret is moved to offset 0 of the atom's chunk so that the DoDelete that follows
        /// acts at that chunk. This happens before the base handler runs.
        /// </summary>
        public override void BeforeOwnedAtomDeleted(Atom atom)
        {
            ContentChunk chunk = ChunkFromAtom(atom);
            
            if (chunk != null)
            {
                TextPosition tp = new TextPosition(chunk, 0);
                SafeMoveTo(false, tp);

                DoDelete();
            }
            
            base.BeforeOwnedAtomDeleted(atom);
        }

        /// <summary>
        /// Linear scan over every line and every chunk, matching by reference and returning the
        /// first match. It returns null when the atom is not in this window's text, and its cost
        /// grows with the size of the content.
        /// </summary>
        private ContentChunk ChunkFromAtom(Atom atom)
        {
            TextLine line = _textContent.GetFirstLine();
            while (line != null)
            {
                foreach (ContentChunk chunk in line.Chunks)
                {
                    if (chunk is AtomChunk && ((AtomChunk)chunk).Atom == atom)
                    {
                        return chunk;
                    }
                }
                line = _textContent.NextLine(line);
            }
            return null;
        }

        #endregion

        #region Picking an image

        /// <summary>
        /// Does nothing if no picker dialog is available. Only an Ok result with a selected id
        /// inserts anything, and the id is given a "SYM:" prefix and inserted at native size. The
        /// using block disposes the dialog after the awaited result.
        /// </summary>
        public async System.Threading.Tasks.Task AskAndInsertImage()
        {
            using (ISymbolPickerDialog sp = AppMngr.GetSystemDialog<ISymbolPickerDialog>(MainWindow))
            {
                if (sp != null)
                {
                    sp.InitializeDialog(
                        MainWindow.MediaManager,
                        "Select Symbol", null, true, false, false);
                    if (await sp.ShowDlg() == PelteMex.Interfaces.DialogReturn.Ok)
                    {
                        if (sp.SelectedSymbolId != null)
                        {
                            InsertImage("SYM:" + sp.SelectedSymbolId);
                        }
                    }
                }
            }
        }
        #endregion

        #region Drag and Drop handling

        /// <summary>
        /// Drops are refused while a system dialog is open. Otherwise the copy effect is offered
        /// only when the data carries an image, text or sound.
        /// </summary>
        public override void OnDragEnter(PelteMex.AtlasCore.Base.Input.DragEventArgs e)
        {
            PelteMex.LWData.IDataObjectHelper ido = e.Data;

            if (_mainWindow.InSystemDialog())
            {
                e.Effect = DragDropEffects.None;
            }
            else if (ido.HasImage() || ido.HasText() || ido.HasSound())
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        public override void OnDragDrop(PelteMex.AtlasCore.Base.Input.DragEventArgs e)
        {
            // Drops are accepted in Normal mode, or in Design mode when the edit mode is not
            // Embedded; every other mode returns without doing anything.
            if (Mode != ApplicationMode.Normal &&
                (Mode != ApplicationMode.Design ||
                 _editMode == MessageWindowEditMode.Embedded))
            {
                return;
            }

            PelteMex.LWData.IDataObjectHelper ido = e.Data;
            if (_mainWindow.InSystemDialog())
            {
                return;
            }

            // In Design mode, pre- and post-edit notifications wrap the drop. Every branch
            // reaches the post notification.
            if (Mode == ApplicationMode.Design)
            {
                MainWindowHost.OnPrePageEdit(PageOf(), "Drag & Drop");
            }

            // Only the first matching branch runs, in this order: image, SymbolReference object,
            // text, then sound. Each branch moves the caret to the drop point before it inserts.
            if (ido.HasImage())
            {
                PelteMex.LWData.SymbolReference symRef = ido.ToSymbolRef(_mainWindow.MediaManager);
                if (symRef != null)
                {
                    MoveToXY(e.X, e.Y);
                    InsertImage(symRef);
                }
            }
            else if (ido.HasType(typeof(PelteMex.LWData.SymbolReference)))
            {
                // The cast object goes straight to InsertImage, which returns without inserting
                // when it is null.
                PelteMex.LWData.SymbolReference symRef = (PelteMex.LWData.SymbolReference)ido.GetData(typeof(PelteMex.LWData.SymbolReference));
                MoveToXY(e.X, e.Y);
                InsertImage(symRef);
            }
            else if (ido.HasText())
            {
                string str = ido.GetTextContent();
                if (!string.IsNullOrEmpty(str))
                {
                    MoveToXY(e.X, e.Y);
                    // Dropped text is converted like raw user text and then inserted with
                    // autospacing on.
                    InsertText(TextContent.ConvertRawText(str));
                }
            }
            else if (ido.HasSound())
            {
                string srcFile = ido.GetSound();
                if (!string.IsNullOrEmpty(srcFile))
                {
                    // The sound file is embedded through the media manager, and the resulting link
                    // is inserted as sound markup. An empty link means nothing is inserted and the
                    // caret is not moved.
                    string wavLink = MainWindow.MediaManager.CreateEmbeddedLink(
                            srcFile, null,
                            ProjectSys.EmbeddingLinkCreateOptions.None);

                    if (!string.IsNullOrEmpty(wavLink))
                    {
                        MoveToXY(e.X, e.Y);
                        _mainWindow.PreMsgWndInsert(this, "");
                        DoInsertText(SoundChunk.EncodeMarkup(wavLink), false);
                        _mainWindow.PostMsgWndInsert(this, false, false);
                    }
                }
            }

            if (Mode == ApplicationMode.Design)
            {
                Page page = PageOf();
                if (page != null)
                    MainWindowHost.OnPostPageEdit(page, "Drag & Drop");
            }

        }


        /// <summary>
        /// Converts a window point to a text position, passing true to XYToPosition; when no
        /// position is found, the caret stays where it is.
        /// </summary>
        private void MoveToXY(int x, int y)
        {
            TextPosition tp = XYToPosition(x, y, true);
            if (tp != null)
            {
                SafeMoveTo(false, tp);
            }
        }

        #endregion

        #region Keyboard handling

        /// <summary>
        /// Most letter shortcuts act only with Control held. The navigation keys use Shift to
        /// extend the selection instead of moving the caret, and Control to step by word, paragraph
        /// or document. The accent keys only set _accent, and OnKeyPress uses it on the next
        /// character. ShowCaret runs after every key, except on the Ctrl+J early return.
        /// </summary>
        public override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
            case Keys.A:
                if (e.Control)
                {
                    SelectAll();
                }
                break;

            case Keys.B:
                if (e.Control)
                {
                    ToggleFontStyle(TextFontStyle.Bold);
                }
                break;
                
            case Keys.E:
                if (e.Control)
                {
                    if (e.Shift)
                    {
                        SetVertJust(VerticalJust.Center);
                    }
                    else
                    {
                        SetHorzJust(HorizontalJust.Center);
                    }
                }
                break;

            case Keys.F:
                if (e.Control)
                {
                    // Because of &&, DoInteractiveWritingSupportAction is only called when Shift
                    // is held. Plain Ctrl+F, and Ctrl+Shift+F when that check returns false, both
                    // run Search.
                    if (e.Shift && DoInteractiveWritingSupportAction())
                    {
                        ChooseAndSetFont();
                    }
                    else
                    {
                        Search();
                    }
                }
                break;

            case Keys.G:
                if (e.Control)
                {
                    AskAndInsertSpeechStyle();
                }
                break;

            case Keys.I:
                if (e.Control)
                {
                    _iIsDown = true;
                    ToggleFontStyle(TextFontStyle.Italic);
                }
                break;

            case Keys.J:
                if (e.Control)
                {
                    // make sure communication functions are enabled
                    if (!DoInteractiveCommAction())
                    {
                        // This return also skips the ShowCaret call at the end of the method.
                        return;
                    }
                    InsertKeyboardKey();
                }
                break;

            case Keys.L:
                if (e.Control)
                {
                    if (e.Shift)
                    {
                        SetHorzJust(HorizontalJust.Left);
                    }
                    else
                    {
                        SetHorzJust(HorizontalJust.Left);
                    }
                }
                break;

            case Keys.N:
                if (e.Control)
                {
                    Clear();
                }
                break;

            case Keys.P:
                if (e.Control)
                {
                    AskAndInsertPause();
                }
                break;

            case Keys.R:
                if (e.Control)
                {
                    if (e.Shift)
                    {
                        SetHorzJust(HorizontalJust.Right);
                    }
                    else
                    {
                        SetHorzJust(HorizontalJust.Right);
                    }
                }
                break;

            case Keys.U:
                if (e.Control)
                {
                    ToggleFontStyle(TextFontStyle.Underline);
                }
                break;

            case Keys.Y:
                if (e.Control)
                {
                    Redo();
                }
                break;

            case Keys.Z:
                if (e.Control)
                {
                    Undo();
                }
                break;
                
            case Keys.Return:
                InsertNewLine();
                break;

            case Keys.Back:
                DoBackspace();
                break;

            case Keys.Delete:
                DoDelete();
                // In this handler only Delete raises TextChanged directly; Backspace does not.
                if (TextChanged != null)
                {
                    TextChanged(this);
                }
                break;

            case Keys.Left:
                if (e.Shift)
                {
                    if (e.Control)
                    {
                        ExtendSelection(CursorMove.WordBack);
                    }
                    else
                    {
                        ExtendSelection(CursorMove.Left);
                    }
                }
                else
                {
                    if (e.Control)
                    {
                        MoveCursor(CursorMove.WordBack);
                    }
                    else
                    {
                        MoveCursor(CursorMove.Left);
                    }
                }
                break;

            case Keys.Right:
                if (e.Shift)
                {
                    if (e.Control)
                    {
                        ExtendSelection(CursorMove.WordForward);
                    }
                    else
                    {
                        ExtendSelection(CursorMove.Right);
                    }
                }
                else
                {
                    if (e.Control)
                    {
                        MoveCursor(CursorMove.WordForward);
                    }
                    else
                    {
                        MoveCursor(CursorMove.Right);
                    }
                }
                break;

            case Keys.Up:
                if (e.Shift)
                {
                    if (e.Control)
                    {
                        ExtendSelection(CursorMove.ParagraphBegin);
                    }
                    else
                    {
                        ExtendSelection(CursorMove.Up);
                    }
                }
                else
                {
                    if (e.Control)
                    {
                        // Ctrl+Up and Ctrl+Down jump to the start or end of the paragraph rather
                        // than moving one line.
                        MoveCursor(CursorMove.ParagraphBegin);
                    }
                    else
                    {
                        MoveCursor(CursorMove.Up);
                    }
                }
                break;

            case Keys.Down:
                if (e.Shift)
                {
                    if (e.Control)
                    {
                        ExtendSelection(CursorMove.ParagraphEnd);
                    }
                    else
                    {
                        ExtendSelection(CursorMove.Down);
                    }
                }
                else
                {
                    if (e.Control)
                    {
                        MoveCursor(CursorMove.ParagraphEnd);
                    }
                    else
                    {
                        MoveCursor(CursorMove.Down);
                    }
                }
                break;

            case Keys.Next:
                PageDown();
                break;

            case Keys.Prior:
                PageUp();
                break;

            case Keys.Home:
                if (e.Shift)
                {
                    if (e.Control)
                    {
                        ExtendSelection(CursorMove.DocumentBegin);
                    }
                    else
                    {
                        // Shift+Home extends to ParagraphBegin, while plain Home moves with
                        // CursorMove.Home.
                        ExtendSelection(CursorMove.ParagraphBegin);
                    }
                }
                else
                {
                    if (e.Control)
                    {
                        MoveCursor(CursorMove.DocumentBegin);
                    }
                    else
                    {
                        MoveCursor(CursorMove.Home);
                    }
                }
                break;

            case Keys.End:
                if (e.Shift)
                {
                    if (e.Control)
                    {
                        ExtendSelection(CursorMove.DocumentEnd);
                    }
                    else
                    {
                        ExtendSelection(CursorMove.ParagraphEnd);
                    }
                }
                else
                {
                    if (e.Control)
                    {
                        MoveCursor(CursorMove.DocumentEnd);
                    }
                    else
                    {
                        MoveCursor(CursorMove.End);
                    }
                }
                break;

            case Keys.F1:
                // F1 and F2 both call ToggleSymButton and differ only in the flag they pass, false
                // or true.
                ToggleSymButton(false);
                break;

            case Keys.F2:
                ToggleSymButton(true);
                break;

            case Keys.F3:
                SearchAgain();
                break;

            case Keys.OemOpenBrackets:	// Ctrl+[ - decrease font size
                if (e.Control)
                {
                    DecreaseSelectedFontSize();
                }
                break;

            case Keys.OemCloseBrackets:		// Ctrl+] - increase font size
                if (e.Control)
                {
                    IncreaseSelectedFontSize();
                }
                break;

            case Keys.OemQuotes:    // Ctrl+' - acute accent (')
                if (e.Control)
                {
                    // The accent is only remembered here; OnKeyPress applies it to the next typed
                    // character and then clears it.
                    _accent = AccentKey.Acute;
                }
                break;

            case Keys.Oemtilde:	// Ctrl+` - grave accent (`) or tilde (~)
                if (e.Control)
                {
                    _accent = e.Shift ? AccentKey.Tilde : AccentKey.Grave;
                }
                break;

            case Keys.Oemcomma:	    // Ctrl+, - cedilla (,)
                if (e.Control)
                {
                    _accent = AccentKey.Cedilla;
                }
                break;

            // Only Ctrl+Shift+; sets the umlaut; Ctrl+; without Shift does nothing.
            case Keys.OemSemicolon:	// Ctrl+: - umlaut (:)
                if (e.Control)
                {
                    if (e.Shift)
                    {
                        _accent = AccentKey.Umlaut;
                    }
                }
                break;

            // tell everyone else to get out of the way; we're busy!
            case Keys.F4:
                break;

            default:
                if (e.Control)
                {
                    // Ctrl+^ - circumflex (^)
                    // NOTE: keep in mind that this actually registers as Shift+6, 
                    // *not* as the OemCaret key that appears on the physical keyboard
                    if (e.Shift && e.KeyCode == Keys.D6)
                    {
                        _accent = AccentKey.Circumflex;
                    }
                }
                break;
            }
            
            _mainWindow.ShowCaret(this);
        }

        /// <summary>
        /// Deleting a selection is its own undo frame, separate from the frame for the typed
        /// character, so undo takes them back in two steps. A pending accent is applied once and
        /// always cleared, even when the table has no entry for the character.
        /// </summary>
        public override void OnKeyPress(KeyPressEventArgs e)
        {
            char newChar = e.KeyChar;

            if (HasSelection())
            {
                OpenUndoFrame();
                DeleteSelection();
                CloseUndoFrame();
            }

            if (_accent != AccentKey.None)
            {
                newChar = ProcessAccent(_accent, newChar);
                _accent = AccentKey.None;
            }

            string str;
            // '{' is doubled because markup tags such as {:p} start with '{', so a single typed
            // brace would otherwise be read as the start of a tag.
            if (newChar == '{')
            {
                str = "{{";
            }
            else
            {
                str = new string(newChar, 1);
            }

            _undoStack.OpenFrame(true);

            InsertText(str);

            CloseUndoFrame();

            // TextChanged fires after the undo frame is closed, for every key press.
            if (TextChanged != null)
            {
                TextChanged(this);
            }
        }

        public override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.I)
            {
                _iIsDown = false;
            }
        }

        /// <summary>
        /// Save is handled with no action, which also keeps it from reaching the base handler. Any
        /// button not listed here goes to the base class.
        /// </summary>
        public override void OnSysButtonDown(SysButton eBtn)
        {
            switch (eBtn)
            {
            case SysButton.Copy:
                CopyToClipboard();
                break;

            case SysButton.SelectAll:
                SelectAll();
                break;

            case SysButton.Cut:
                CutToClipboard();
                break;

            case SysButton.Paste:
                PasteFromClipboard();
                break;

            case SysButton.Save:
                break;

            case SysButton.Undo:
                Undo();
                break;

            case SysButton.Redo:
                Redo();
                break;

            default:
                base.OnSysButtonDown(eBtn);
                break;
            }
        }

        #endregion

        #region User level method impleentation

        /// <summary>
        /// One undo frame covers both the selection deletion and the paragraph break. The break is
        /// registered at the caret before NewParagraph splits the text there.
        /// </summary>
        public void InsertNewLine()
        {
            OpenUndoFrame();
            if (HasSelection())
            {
                DeleteSelection();
            }
            _undoStack.RegisterNewParagraph(CurrentPosition);
            NewParagraph();
            CloseUndoFrame();
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Linear search of _accentKeys for an entry matching both the accent and the input
        /// character, returning that entry's output character. When no entry matches, the character
        /// is returned unchanged.
        /// </summary>
        private static char ProcessAccent(AccentKey acc, char ch)
        {
            for (int i = 0; i < _accentKeys.Length; i++)
            {
                if (_accentKeys[i].Accent == acc &&
                    _accentKeys[i].InChar == ch)
                {
                    return _accentKeys[i].OutChar;
                }
            }
            return ch;
        }

        /// <summary>
        /// Raw user text is converted first. If the text is empty after conversion, the method
        /// returns before PreMsgWndInsert, so no notification pair is sent. Embedded slots are
        /// resolved, and the embedded value is passed to PreMsgWndInsert. Symbolation is then
        /// chosen from symbolateType. Always symbolates. UseConfig symbolates only when Symbolate
        /// is on and the expanded text has no button. Never turns off _textContent.AlwaysSymbolate
        /// for this insert. Any other value simply inserts as text.
        /// </summary>
        public void InsertText(string text, bool isUserText, SymbolateType symbolateType)
        {
            if (isUserText)
            {
                text = TextContent.ConvertRawText(text);
            }

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            string expandedText;
            string embedded;
            expandedText = ResolveEmbeddedSlots(_mainWindow, text, null, true, out embedded);

            _mainWindow.PreMsgWndInsert(this, embedded);

            bool doSymbolate = false;
            // The content's AlwaysSymbolate is saved so that the Never case's override is undone
            // once this insert finishes.
            bool savedAlwaysSymbolate = _textContent.AlwaysSymbolate;

            if (symbolateType == SymbolateType.Always)
            {
                doSymbolate = true;
            }
            else if (symbolateType == SymbolateType.UseConfig)
            {                
                if (Symbolate)
                {
                    // Text that already contains a button is inserted as it is rather than
                    // symbolated again.
                    if (!TextContent.ContainsButton(expandedText))
                    {
                        doSymbolate = true;
                    }
                }
            }
            else
            {
                if (symbolateType == SymbolateType.Never)
                {
                    this._textContent.AlwaysSymbolate = false;
                }
            }

            if (doSymbolate)
            {
                this.InsertSymbolatedText(expandedText);
            }
            else
            {
                this.InsertText(expandedText);
            }

            // Restored on both the symbolated and the plain path, before the post-insert
            // notification is sent.
            this._textContent.AlwaysSymbolate = savedAlwaysSymbolate;

            _mainWindow.PostMsgWndInsert(this, false, false);
        }

        /// <summary>
        /// Returns true when the text carries any of six tag types: speech effect, speech style,
        /// button, code, sound or paragraph.
        /// </summary>
        public static bool ContainsIllegalButtonText(string text)
        {
            // buttons can't contain these items, so we need special handling
            return TextMarkupTag.HasTag(text, TextMarkupTagType.SpeechEffect) ||
                   TextMarkupTag.HasTag(text, TextMarkupTagType.SpeechStyle) ||
                   TextMarkupTag.HasTag(text, TextMarkupTagType.Button) ||
                   TextMarkupTag.HasTag(text, TextMarkupTagType.Code) ||
                   TextMarkupTag.HasTag(text, TextMarkupTagType.Sound) ||
                   TextMarkupTag.HasTag(text, TextMarkupTagType.Paragraph);
        }

        public void InsertText(string str)
        {
            // This overload always turns autospacing on; callers that must not gain spaces call
            // DoInsertText with false instead.
            DoInsertText(str, true);
        }

        /// <summary>
        /// Spelling is suppressed for the whole call, and both return paths restore it. Any
        /// selection is deleted even when str is empty. The steps run in this order: pending clear,
        /// undo start, capitalization, autospacing, speech, insert, caret and redraw, undo
        /// registration, spelling update.
        /// </summary>
        public void DoInsertText(string str, bool doAutospace)
        {
            SuppressSpelling();

            if (HasSelection())
            {
                DeleteSelection();
            }

            if (str == null || str.Length == 0)
            {
                RestoreSpelling();
                return;
            }

            if (ClearNext)
            {
                if (ClearAfterSpeech && Autoprocessing)
                {
                    DoClear();
                }
                ClearNext = false;
            }

            // The undo start is taken after the selection is deleted and any clear has run, but
            // before the autospace step moves the cursor, so undo restores the cursor to where typing began.
            MWUndoPosition oldPos = new MWUndoPosition(CurrentPosition);
            
            bool wrapped;

            if (Autocapitalize && _capitalizeNext && Autoprocessing)
            {
                _capitalizeNext = false;
                // str is known to be non-empty here because of the early return above.
                if (Char.IsLower(str[0]))
                {
                    //capitalize the first letter
                    string cap = new string(Char.ToUpper(str[0]), 1);
                    if (str.Length > 1)
                    {
                        str = cap + str.Substring(1);
                    }
                    else
                    {
                        str = cap;
                    }
                }
            }

            Paragraph oldP;
            int oldOffset;
            // The old paragraph and offset are kept because the insert can change positions. They
            // are used below to redraw from the original spot when no wrap occurred.
            _textContent.PositionToParaOffset(CurrentPosition, out oldP, out oldOffset);

            bool autospaced = false;
            // Example of the first autospacing case: caret after "Hi " and the user types ".". The
            // caret steps back before the space, "." is inserted there, and newPos is advanced
            // past the existing space, giving "Hi. " with the caret at the end. oldPos was
            // captured before the step back.
            if (doAutospace && Autospace && Autoprocessing)
            {
                if (str.Length == 1)
                {
                    // user is typing a single sentence-end/middle char
                    if (PelteMex.LWData.LWDataManager.IsEndSentenceCharacter(str[0])
                              || PelteMex.LWData.LWDataManager.IsMidSentenceCharacter(str[0]))
                    {
                        if (PelteMex.LWData.LWDataManager.IsWhiteSpace(PrevCharacter(CurrentPosition)))
                        {
                            // let's pretend like the previous space
                            // never existed.  We're going to put it back
                            // right after we paste the rest of this character
                            CurrentPosition = _textContent.PrevPosition(CurrentPosition);
                        
                            // remember that we did this
                            autospaced = true;
                        }
                    }
                }
                // either the user is not typing a single sentence-ending/middle 
                // character, or they are pasting text that ends with a sentence-ending
                // character then run on to the next sentence
                if (!autospaced &&
                    (PelteMex.LWData.LWDataManager.IsEndSentenceCharacter(str[str.Length-1])
                          || PelteMex.LWData.LWDataManager.IsMidSentenceCharacter(str[str.Length-1])))
                {
                    // Second case: text ending in a sentence character gets a trailing space when
                    // the character at the caret is not whitespace. For example, typing "," at
                    // "Hi|there" gives "Hi, there".
                    if (!PelteMex.LWData.LWDataManager.IsWhiteSpace(_textContent.CharacterAt(CurrentPosition)))
                    {
                        str += " ";
                    }
                }
            }

            // moved this here so selections are not included
            EntrySpeakStemPlusText(str);

            TextPosition newPos = _textContent.InsertText(str, CurrentPosition, out wrapped);
            if (autospaced)
            {
                newPos = _textContent.NextPosition(newPos);
                // wrapped is forced to true so the full move-and-redraw path runs, because the
                // caret jumped past the reused space.
                wrapped = true;
            }

            if (wrapped)
            {
                SafeMoveTo(false, newPos);
                ResetStartLine(_startLine);
                Invalidate();
            }
            else
            {
                // Without wrapping, the full redraw is needed only when the new caret falls
                // outside the horizontally visible range.
                if (_noWrap && MustScrollLeftOrRight(newPos))
                {
                    SafeMoveTo(false, newPos);
                    Invalidate();
                }
                else
                {
                    // Otherwise only the affected lines are redrawn, starting from the pre-insert
                    // spot rebuilt from its paragraph and offset.
                    TextPosition newStart = TextContent.ParaOffsetToPosition(oldP, oldOffset);
                    CurrentPosition = newPos;
                    DisplayLineFrom(newStart);
                }
            }

            // create an "insert text" UNDO operation
            _undoStack.RegisterInsert(str, oldPos, new MWUndoPosition(newPos));

            EvaluatePosition(true);

            RestoreSpelling();

            // Spelling is rechecked from the position where the insert began, taken from the undo
            // start.
            UpdateSpelling(MsgWndActionType.InsertText, 
                oldPos.TextPositionOf(this));

            MarkAsModified();
        }

        /// <summary>
        /// Does nothing unless both Autospace and Autoprocessing are on. If the caret is before
        /// whitespace, it steps over that whitespace instead of adding more. Otherwise one space is
        /// inserted, but only when the caret is at the very start or the previous character is not
        /// whitespace. If the step right finds no position, nothing happens.
        /// </summary>
        public void SmartAddSpace()
        {
            if (!Autospace || !Autoprocessing) return;

            if (LWData.LWDataManager.IsWhiteSpace(_textContent.CharacterAt(CurrentPosition)))
            {
                // the cursor is immediately before white space
                //  eat the white space
                TextPosition tp = NewCursorPos(CursorMove.Right, CurrentPosition);
                if (tp != null)
                {
                    SafeMoveTo(false, tp);
                    return;
                }
            }
            else
            {
                // the cursor is not immediately before white space
                TextPosition tp = _textContent.PrevPosition(CurrentPosition);
                if (tp == null || !LWData.LWDataManager.IsWhiteSpace(_textContent.CharacterAt(tp)))
                {
                    DoInsertText(" ", false);
                }
            }
        }

        public static string Capitalize(string value)
        {
            // Uses the current culture's title casing, which capitalizes the first letter of every
            // word and lowers the rest. For example, "hello wORLD" becomes "Hello World", while
            // words entirely in capitals are left as they are.
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(value);
        }

        /// <summary>
        /// Only the first character is lowered, and null or empty input comes back unchanged. For
        /// example, "Hello World" becomes "hello World".
        /// </summary>
        public static string Uncapitalize(string value)
        {
            if (!string.IsNullOrEmpty(value) && Char.IsUpper(value[0]))
            {
                string lower = new string(Char.ToLower(value[0]), 1);
                if (value.Length > 1)
                {
                    value = lower + value.Substring(1);
                }
                else
                {
                    value = lower;
                }
            }

            return value;
        }

        /// <summary>
        /// Copies the text through, replacing each button tag with its StringValue. Each pass
        /// appends the text before the next button tag, then, if any text remains, parses one tag
        /// and appends its string value. The loop ends once text becomes null.
        /// </summary>
        private string RemoveButtonsFromText(string text)
        {
            string result = "";

            do
            {
                string leading = TextMarkupTag.ConsumeUpToTag(
                    TextMarkupTagType.Button, false, ref text);
                if (leading != null && leading.Length > 0)
                {
                    result = String.Concat(result, leading);
                }
                if (text != null)
                {
                    TextMarkupTag tag = TextMarkupTag.ParseOne(ref text);
                    result = String.Concat(result, tag.StringValue);
                }

            } while (text != null);

            return result;
        }

        /// <summary>
        /// Computes the position's x relative to the start line. It returns true when x lies
        /// outside the visible band from ContentXOffset to ContentXOffset + ContentWidth(), or when
        /// the position is at line end while the view is scrolled right. For example, with offset
        /// 0, width 300 and x 320, it returns true.
        /// </summary>
        private bool MustScrollLeftOrRight(TextPosition pos)
        {
            float x, y;
            _textContent.PositionToXY(_startLine, pos, out x, out y);
            bool atEOL = _textContent.LineEnd(pos) == pos;
            return x < ContentXOffset || x > (ContentXOffset + ContentWidth())
                    || (atEOL && ContentXOffset > 0);
        }

        /// <summary>
        /// If either argument is null, nothing is inserted. Otherwise the slot is encoded as markup
        /// and inserted with autospacing on.
        /// </summary>
        public void InsertSlot(string slotName, string value)
        {
            if (slotName == null || value == null)
            {
                return;
            }
            InsertText(SlotChunk.EncodeMarkup(slotName, value));
        }

        /// <summary>
        /// When DontAllowSymbols is set, this falls back to a plain slot, which applies its own
        /// null checks. Otherwise all three arguments are required. Speech is suppressed while the
        /// button markup goes in, and then the slot value is spoken instead. The value serves as
        /// both the button's label and its slot value, at SymbolButtonHeight.
        /// </summary>
        public void InsertSlotButton(string slotName, string value, PelteMex.LWData.SymbolReference symbolRef)
        {
            if (DontAllowSymbols)
            {
                InsertSlot(slotName, value);
                return;
            }

            if (slotName == null || value == null || symbolRef == null)
            {
                return;
            }

            EntrySpeakStem();

            // don't allow the button content to be speached, we'll speak the "value" instead
            SuppressSpeech = true;
            this.InsertText(SlotButtonChunk.EncodeMarkup(value, symbolRef, SymbolButtonHeight, slotName, value));
            SuppressSpeech = false;
            EntrySpeakText(value);
        }

        public void InsertPageBreak()
        {
            // The page break goes in as {:pb} markup through the main window's insert call, with
            // an empty second argument, rather than being inserted into this window directly.
            _mainWindow.InsertMsgWndText("{:pb}", "");
        }

        public void InsertPause(int msecs)
        {
            // The pause goes in as silence markup encoding the given number of milliseconds,
            // inserted through the main window in the same way as a page break.
            _mainWindow.InsertMsgWndText(SilenceChunk.EncodeMarkup(msecs), "");
        }

        #endregion
    }
}
