using System.Collections.Generic;

namespace PelteMex.Core
{
    /// <summary>
    /// Back and forward history of at most maxSize items. Adding drops the items ahead of the current
    /// one; past maxSize the oldest is dropped. Dropped items are disposed.
    /// </summary>
    public class HistoryStack
    {
        private readonly List<HistoryStackItem> _items = new List<HistoryStackItem>();
        private readonly int _maxSize;
        private int _current = -1;

        public HistoryStack(int maxSize)
        {
            _maxSize = maxSize;
        }

        public HistoryStackItem CurrentItem
        {
            get { return _current >= 0 ? _items[_current] : null; }
        }

        public void Add(HistoryStackItem item)
        {
            while (_items.Count > _current + 1)
                RemoveAt(_items.Count - 1);
            _items.Add(item);
            if (_items.Count > _maxSize)
                RemoveAt(0);
            _current = _items.Count - 1;
        }

        public void Clear()
        {
            while (_items.Count > 0)
                RemoveAt(_items.Count - 1);
            _current = -1;
        }

        public bool CanGoBack()
        {
            return _current > 0;
        }

        public bool CanGoForward()
        {
            return _current < _items.Count - 1;
        }

        public void Back()
        {
            if (CanGoBack())
                _current--;
        }

        public void Forward()
        {
            if (CanGoForward())
                _current++;
        }

        /// <summary>
        /// The items behind the current one, nearest first.
        /// </summary>
        public HistoryStackItem[] BackItemList()
        {
            List<HistoryStackItem> list = _items.GetRange(0, _current < 0 ? 0 : _current);
            list.Reverse();
            return list.ToArray();
        }

        /// <summary>
        /// The items ahead of the current one, nearest first.
        /// </summary>
        public HistoryStackItem[] ForwardItemList()
        {
            return _items.GetRange(_current + 1, _items.Count - _current - 1).ToArray();
        }

        private void RemoveAt(int index)
        {
            _items[index].Dispose();
            _items.RemoveAt(index);
        }
    }
}
