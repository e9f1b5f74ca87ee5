using System.Collections;
using System.Collections.Generic;

namespace PelteMex.Themes
{
    /// <summary>
    /// A read-only view by index of a theme's list; an index outside the list gives null.
    /// </summary>
    public class ThemeIndexCollection<T> : IEnumerable<T> where T : class
    {
        protected List<T> _list;

        public ThemeIndexCollection(List<T> list)
        {
            _list = list;
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public T this[int index]
        {
            get { return index >= 0 && index < _list.Count ? _list[index] : null; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
