using System.Collections;
using System.Collections.Generic;

namespace PelteMex.Core
{
    /// <summary>
    /// Intrusive doubly linked list of LinkListNode items. An item is in one list at a time:
    /// adding it to a list first takes it out of the one it was in.
    /// </summary>
    public class LinkList<T> : IEnumerable<T> where T : LinkListNode<T>
    {
        public T First { get; private set; }
        public T Last { get; private set; }
        public int Count { get; private set; }

        /// <summary>
        /// Walks from the first item, so the cost grows with the index; null when out of range.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    return null;

                T item = First;
                while (index-- > 0)
                    item = item.Next;
                return item;
            }
        }

        public T Add(T item)
        {
            return InsertAfter(Last, item);
        }

        public T InsertAfter(T after, T item)
        {
            if (item == null)
                return null;

            if (item.List != null)
                item.List.Remove(item);

            item.List = this;
            item.Prev = after;
            item.Next = (after != null) ? after.Next : First;

            if (item.Next != null)
                item.Next.Prev = item;
            else
                Last = item;

            if (after != null)
                after.Next = item;
            else
                First = item;

            Count++;
            OnAdded(item);
            return item;
        }

        public T InsertBefore(T before, T item)
        {
            return InsertAfter(before != null ? before.Prev : Last, item);
        }

        public bool Remove(T item)
        {
            if (item == null || item.List != this)
                return false;

            if (item.Prev != null)
                item.Prev.Next = item.Next;
            else
                First = item.Next;

            if (item.Next != null)
                item.Next.Prev = item.Prev;
            else
                Last = item.Prev;

            item.Next = null;
            item.Prev = null;
            item.List = null;
            Count--;
            OnRemoved(item);
            return true;
        }

        public bool RemoveLast()
        {
            return Remove(Last);
        }

        public void Clear()
        {
            while (Last != null)
                Remove(Last);
        }

        public bool Contains(T item)
        {
            return item != null && item.List == this;
        }

        protected virtual void OnAdded(T item)
        {
        }

        protected virtual void OnRemoved(T item)
        {
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The next item is read before yielding, so the loop body may remove the current one.
            T item = First;
            while (item != null)
            {
                T next = item.Next;
                yield return item;
                item = next;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
