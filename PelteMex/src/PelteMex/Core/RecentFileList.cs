using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

namespace PelteMex.Core
{
    /// <summary>
    /// Represents a record of the files that were used recently.
    /// </summary>
    public abstract class RecentFileList : IEnumerable
    {
        /// <summary>
        /// Ordered with the most recent first, and never longer than _maxRecents.
        /// </summary>
        protected List<string> _recentList;
        protected int _maxRecents;

        // Protect the default constructor.
        private RecentFileList() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="maxItems">The maximum number of recent files to track.
        /// If you are storing them someplace like the registry, make sure you
        /// have room to store them.</param>
        public RecentFileList(int maxItems)
        {
            // A non-positive limit is raised to 1.
            if (maxItems <= 0)
                maxItems = 1;
            _maxRecents = maxItems;

            _recentList = new List<string>();
        }


        /// <summary>
        /// Reloads the list from storage, keeping only files that still exist.
        /// </summary>
        public void Load()
        {
            // The list is emptied first without saving. Entries that are empty, no longer on disk,
            // or exact duplicates are dropped.
            Clear(false);
            string[] list = LoadItems();
            if (list == null || list.Length == 0)
                return;

            foreach (string file in list)
            {
                if (!string.IsNullOrEmpty(file) && File.Exists(file) && !_recentList.Contains(file))
                {
                    _recentList.Add(file);
                }
            }
        }

        /// <summary>
        /// Stores the list into persistent storage.
        /// </summary>
        public void Save()
        {
            // Only files that still exist are written, so missing files drop out of storage,
            // though they stay in memory.
            List<string> list = new List<string>();

            for (int i = 0; i < _recentList.Count; i++)
            {
                if (!string.IsNullOrEmpty(_recentList[i]) && File.Exists(_recentList[i]))
                {
                    list.Add(_recentList[i]);
                }
            }

            SaveItems(list.ToArray());
        }

        /// <summary>
        /// Add an item to the list. 
        /// </summary>
        public void Add(string path, bool save)
        {
            // The full path is stored so that different spellings of the same file compare equal.
            // Comparison ignores case.
            path = Path.GetFullPath(path);

            int idx = -1;
            int numItems = 0; // the number of items used
            for (int i = 0; i < _recentList.Count; i++)
            {
                if (!string.IsNullOrEmpty(_recentList[i]))
                {
                    numItems++;
                }
                if (string.Compare(_recentList[i], path, true) == 0)
                {
                    idx = i;
                }
            }

            if (idx != -1)
            {
                // For mru list, move it to the front
                MoveToFront(idx);

                if (save)
                    Save();
                return;
            }

            _recentList.Insert(0, path);

            // Only one entry is inserted at a time, so removing the single entry just past the
            // limit is enough.
            if (_recentList.Count > _maxRecents)
                _recentList.RemoveAt(_maxRecents);

            if (save)
                Save();
            return;
        }

        /// <summary>
        /// Changes the max number of tracked items. This trims the list if necessary.
        /// </summary>
        public int MaxRecents
        {
            get { return _maxRecents; }
            set
            {
                if (value < 1)
                    value = 1;

                _maxRecents = value;

                // Lowering the limit drops the oldest entries from the end.
                while (_recentList.Count > _maxRecents)
                    _recentList.RemoveAt(_recentList.Count - 1);
            }
        }

        /// <summary>
        /// Removes an item from the list.
        /// </summary>
        public void Remove(string path, bool save)
        {
            for (int i = 0; i < _recentList.Count; i++)
            {
                // Only the first match, ignoring case, is removed. The path is not made absolute
                // first.
                if (string.Compare(_recentList[i], path, true) == 0)
                {
                    _recentList.RemoveAt(i);
                    break;
                }
            }

            if (save)
                Save();
        }

        /// <summary>
        /// Removes all entries from the list.
        /// </summary>
        public void Clear(bool save)
        {
            _recentList.Clear();

            if (save)
                Save();
        }

        /// <summary>
        /// Gives the number of items currently in the list.
        /// </summary>
        public int Count
        {
            get { return _recentList.Count; }
        }

        /// <summary>
        /// Returns an item from the list.
        /// </summary>
        public string this[int index]
        {
            get { return _recentList[index]; }
        }

        /// <summary>
        /// Derived classes provide storage. By default nothing is loaded or saved.
        /// </summary>
        protected virtual string[] LoadItems()
        {
            return null;
        }

        protected virtual void SaveItems(string[] items)
        {
            // Do nothing!
        }

        private void MoveToFront(string path)
        {
            int idx = -1;
            for (int i = 0; i < _recentList.Count; i++)
            {
                if (!string.IsNullOrEmpty(_recentList[i]) && string.Compare(_recentList[i], path, true) == 0)
                {
                    idx = i;
                    break;
                }
            }
            if (idx == -1)
            {
                return;
            }

            MoveToFront(idx);
        }

        /// <summary>
        /// Rebuilds the list with the chosen entry first, keeping the order of the others and
        /// dropping any empty entries.
        /// </summary>
        private void MoveToFront(int idx)
        {
            if (idx < 0 || idx >= _recentList.Count || string.IsNullOrEmpty(_recentList[idx]))
                return;

            List<string> list = new List<string>();
            list.Add(_recentList[idx]);

            for (int i = 0; i < _recentList.Count; i++)
            {
                if (i != idx && !string.IsNullOrEmpty(_recentList[i]))
                    list.Add(_recentList[i]);
            }

            _recentList = list;
        }

        /// <summary>
        /// Gets an enumerator for the list. Handy if you want to bind it to a
        /// controll, for example.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _recentList.GetEnumerator();
        }
    }
}
