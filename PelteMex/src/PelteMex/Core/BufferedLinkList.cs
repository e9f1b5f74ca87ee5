using System.Collections.Generic;

namespace PelteMex.Core
{
    /// <summary>
    /// A LinkList that keeps removed items for reuse, for stacks that push and pop on every step.
    /// Add() hands out a free item (or a new one); OnFree is called on each item as it is removed,
    /// before it goes back to the free pool.
    /// </summary>
    public class BufferedLinkList<T> : LinkList<T> where T : LinkListNode<T>, new()
    {
        private readonly Stack<T> _free = new Stack<T>();

        public T Add()
        {
            T item = _free.Count > 0 ? _free.Pop() : new T();
            return Add(item);
        }

        protected override void OnRemoved(T item)
        {
            OnFree(item);
        }

        protected virtual void OnFree(T item)
        {
            _free.Push(item);
        }
    }
}
