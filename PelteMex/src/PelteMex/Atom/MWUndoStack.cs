/*
 * Holds undo as a list of frames, each a list of records, and redo as a flat list of whole-text
 * snapshots. A record either carries markup and a caret, and is undone by clearing the text and
 * inserting the markup again, or carries the start and end of an insert, and is undone by deleting
 * that range. Any new record clears redo. Undo saves the current text to redo before replaying a
 * frame, and Redo saves it as a new undo frame before restoring. Positions are kept as paragraph
 * offsets and resolved against the window's TextContent only at replay.
 */
using System;
using System.Collections.Generic;
using Common.Base.DataTypes;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// Undo and redo for a message window. A change registered before it is made keeps the whole
    /// text as document markup with the caret; an insert, registered after it is made, keeps the
    /// range it filled. Changes registered inside an open frame are undone as one step. Undoing
    /// keeps the text as it was for redo.
    /// </summary>
    public class MWUndoStack
    {
        private readonly MessageWindow _window;
        /// <summary>
        /// Oldest frame first, so the last entry is undone next; each inner list is in registration
        /// order.
        /// </summary>
        private readonly List<List<Record>> _undo = new List<List<Record>>();
        /// <summary>
        /// Holds only snapshot records, since both Undo and Redo push what Snapshot returns.
        /// </summary>
        private readonly List<Record> _redo = new List<Record>();
        /// <summary>
        /// The open frame, or null when none is open; _frameDepth counts OpenFrame calls not yet
        /// closed.
        /// </summary>
        private List<Record> _frame;
        private int _frameDepth;

        public MWUndoStack(MessageWindow window)
        {
            _window = window;
        }

        public MWUndoStack CreateCopy(MessageWindow window)
        {
            var copy = new MWUndoStack(window);
            // The inner lists are new, so adding to one stack's frames leaves the other's alone.
            // The open frame and its depth are not carried over.
            foreach (List<Record> frame in _undo) copy._undo.Add(new List<Record>(frame));
            copy._redo.AddRange(_redo);
            return copy;
        }

        /// <summary>
        /// Starts a step that takes every change until the matching CloseFrame. Frames nest;
        /// the typing flag is kept by nothing here.
        /// </summary>
        public void OpenFrame(bool typing)
        {
            // Post-increment: only the call that takes the depth from 0 to 1 starts a list, and
            // nested opens add to that same list.
            if (_frameDepth++ == 0)
            {
                _frame = new List<Record>();
            }
        }

        public void CloseFrame()
        {
            // A CloseFrame at depth 0 is ignored. For example, Open, Open, Close leaves depth 1
            // and the frame still open; the second Close pushes it.
            if (_frameDepth == 0 || --_frameDepth > 0)
            {
                return;
            }

            // Empty frames are dropped, so Undo never pops a step that changes nothing.
            if (_frame.Count > 0)
            {
                _undo.Add(_frame);
            }
            _frame = null;
        }

        public bool CanUndo() => _undo.Count > 0 || (_frame != null && _frame.Count > 0);

        public bool CanRedo() => _redo.Count > 0;

        public void ClearUndo() => _undo.Clear();

        public void ClearRedo() => _redo.Clear();

        public void Undo()
        {
            // Records in a still-open frame become their own step, and a fresh list keeps the
            // frame open for later records.
            if (_frame != null && _frame.Count > 0)
            {
                _undo.Add(_frame);
                _frame = new List<Record>();
            }
            if (_undo.Count == 0)
            {
                return;
            }

            List<Record> frame = _undo[_undo.Count - 1];
            _undo.RemoveAt(_undo.Count - 1);
            // Taken before replaying, so Redo comes back to the text as it is now.
            _redo.Add(Snapshot());
            // Replayed last to first. For example, a frame [snapshot before a delete, insert]
            // first deletes the inserted range, then the snapshot puts back the text as it was
            // before the delete.
            for (int i = frame.Count - 1; i >= 0; i--)
            {
                frame[i].Undo(this);
            }
        }

        public void Redo()
        {
            if (_redo.Count == 0)
            {
                return;
            }

            Record state = _redo[_redo.Count - 1];
            _redo.RemoveAt(_redo.Count - 1);
            // The text before the redo goes in as a one-record frame, so Undo can reverse this
            // redo.
            _undo.Add(new List<Record> { Snapshot() });
            state.Undo(this);
        }

        /// <summary>
        /// Converted at once to paragraph offsets, which keep their meaning after rewrapping; the
        /// markup argument is not kept.
        /// </summary>
        public void RegisterInsert(string markup, TextPosition start, TextPosition end) =>
            RegisterInsert(markup, new MWUndoPosition(start), new MWUndoPosition(end));

        public void RegisterInsert(string markup, MWUndoPosition start, MWUndoPosition end) =>
            Add(new Record { Start = start, End = end });

        /// <summary>
        /// These ignore their arguments and keep the whole text and caret as they are now, so they
        /// have to be called before the text is changed.
        /// </summary>
        public void RegisterDelete(TextPosition pos1, TextPosition pos2, bool backspace) => Add(Snapshot());

        public void RegisterNewParagraph(TextPosition pos) => Add(Snapshot());

        public void RegisterTextFormat(TextPosition pos1, TextPosition pos2, TextFormatting format) => Add(Snapshot());

        public void RegisterChangeTextFormat(TextPosition pos1, TextPosition pos2) => Add(Snapshot());

        public void RegisterParaFormat(TextPosition pos1, TextPosition pos2, ParaFormatting format) => Add(Snapshot());

        public void RegisterSpeechStyle(TextPosition pos1, TextPosition pos2, SpeechStyle style) => Add(Snapshot());

        public void RegisterHorzJust(TextPosition pos1, TextPosition pos2, HorizontalJust just) => Add(Snapshot());

        public void RegisterVertJust(VerticalJust oldJust, VerticalJust newJust) => Add(Snapshot());

        private void Add(Record record)
        {
            // Any new change makes the redo states stale, so they are discarded.
            _redo.Clear();
            if (_frame != null)
            {
                _frame.Add(record);
            }
            else
            {
                _undo.Add(new List<Record> { record });
            }
        }

        private Record Snapshot()
        {
            TextContent content = _window.TextContent;
            return new Record
            {
                Markup = content.GetText(GetTextType.DocumentMarkup, true, true, true),
                Caret = _window.CurrentPosition == null ? null : new MWUndoPosition(_window.CurrentPosition),
            };
        }

        private class Record
        {
            public string Markup;
            public MWUndoPosition Caret;
            public MWUndoPosition Start;
            public MWUndoPosition End;

            public void Undo(MWUndoStack stack)
            {
                TextContent content = stack._window.TextContent;
                TextPosition caret;
                bool wrapped;

                if (Markup != null)
                {
                    content.Clear();
                    // The text is replaced in full; the caret is resolved afterwards, because its
                    // paragraph index must refer to the rebuilt text.
                    content.InsertText(Markup, content.StartPositionOf(), out wrapped);
                    caret = Caret?.TextPositionOf(stack._window) ?? content.StartPositionOf();
                }
                else
                {
                    TextPosition start = Start.TextPositionOf(stack._window);
                    // DeleteText is given the position just before End. When that is null or
                    // before start, as for an empty insert, nothing is deleted and the caret goes
                    // to start.
                    TextPosition end = content.PrevPosition(End.TextPositionOf(stack._window));
                    TextLine top = content.GetFirstLine();
                    caret = end != null && end >= start ? content.DeleteText(start, end, ref top, out wrapped) : start;
                }

                // Either branch ends with the window's caret at the restored place.
                stack._window.MoveTo(caret);
            }
        }
    }
}
