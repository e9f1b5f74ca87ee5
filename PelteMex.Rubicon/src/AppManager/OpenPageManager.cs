/*
 * Caches pages opened in player mode by page id, each with its own undo/redo stack; other modes
 * open pages through the main window and are not cached. An entry whose page has lost its
 * PageRecord is dropped lazily on lookup, and CleanupDeletedPages drops ids the project no longer
 * has as an MpsPage. Clear and Dispose release the tracked pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelteMex.AppManager;
using PelteMex.Atom;

using ProjectSys;

namespace PelteMex.Rubicon.AppManager
{
    public class OpenPageManager : IDisposable
    {
        private readonly MpsManager _projectManager;

        public OpenPageManager(MpsManager projectManager)
        {
            _projectManager = projectManager;
        }

        /// <summary>
        /// Raised once for each newly tracked page, with that page's fresh stack.
        /// </summary>
        public event Action<UndoRedoStack> UndoRedoStackCreated;

        public UndoRedoStack GetPageUndoStack(int pageId)
        {
            // The indexer throws KeyNotFoundException for an untracked id and does not check
            // whether the page is still live.
            return _openPages[pageId].UndoStack;
        }

        public Page OpenPage(MainWindow mainWindow, int pageId)
        {
            // Outside player mode the main window opens the page and nothing is tracked here, so
            // no undo stack is created for it.
            if (mainWindow.Mode != ApplicationMode.Player)
            {
                return mainWindow.PageOpen(pageId);
            }

            // A cached, still-live page is reused instead of being opened a second time.
            Page page = FindOpenPage(pageId);
            if (page == null)
            {
                page = Page.OpenPage(mainWindow, pageId);
                TrackPage(mainWindow.Mode, page);
            }

            return page;
        }

        private class PageState
        {
            public PageState(Page page)
            {
                Page = page;
            }

            public Page Page { get; }

            /// <summary>
            /// Each page state owns its stack, created together with the state and kept for as long
            /// as the entry lives.
            /// </summary>
            public UndoRedoStack UndoStack { get; } = new UndoRedoStack();
        }

        private readonly Dictionary<int, PageState> _openPages = new Dictionary<int, PageState>();

        public Page FindOpenPage(int pageId)
        {
            if (_openPages.TryGetValue(pageId, out PageState state))
            {
                // A page whose PageRecord became null is treated as closed: its entry is removed
                // and null is returned so the caller reopens it.
                if (state.Page.PageRecord != null)
                {
                    return state.Page;
                }

                _openPages.Remove(pageId);
            }

            return null;
        }

        public void TrackPage(ApplicationMode mode, Page newPage)
        {
            // An id that is already tracked is ignored, keeping its existing stack and raising no
            // event.
            if (mode == ApplicationMode.Player && newPage != null && !_openPages.ContainsKey(newPage.PageId))
            {
                PageState state = new PageState(newPage);
                _openPages.Add(newPage.PageId, state);

                UndoRedoStackCreated?.Invoke(state.UndoStack);
            }
        }

        public IEnumerable<Page> GetOpenPages()
        {
            // Filters stale pages lazily without removing their entries; FindOpenPage or
            // CleanupDeletedPages removes those.
            return _openPages.Values.Select(x => x.Page).Where(p => p.PageRecord != null);
        }


        public void CleanupDeletedPages()
        {
            // Keys are copied with ToList so entries can be removed while looping.
            foreach (int key in _openPages.Keys.ToList())
            {
                // Removes the entry without disposing the page.
                if (!(_projectManager.GetRecord(key) is MpsPage))
                {
                    _openPages.Remove(key);
                }
            }
        }


        /// <summary>
        /// Disposes every tracked page when asked to, and then forgets them all.
        /// </summary>
        public void Clear(bool disposeOpenPages)
        {
            // With disposeOpenPages false the pages stay alive for whoever else holds them; only
            // the references here are dropped.
            if (disposeOpenPages)
            {
                foreach (PageState state in _openPages.Values)
                {
                    state.Page.Dispose();
                }
            }

            _openPages.Clear();
        }

        public void Dispose()
        {
            Clear(true);
        }
    }
}
