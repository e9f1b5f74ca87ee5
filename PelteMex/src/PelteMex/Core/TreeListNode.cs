namespace PelteMex.Core
{
    /// <summary>
    /// A node of a tree whose children are kept in a LinkList, so each node also knows its
    /// siblings (Next, Prev) and its Parent.
    /// </summary>
    public class TreeListNode<T> : LinkListNode<T> where T : TreeListNode<T>
    {
        /// <summary>
        /// The child list of one node: adding a node sets its Parent, removing clears it.
        /// </summary>
        public class ChildList : LinkList<T>
        {
            private readonly T _owner;

            public ChildList(T owner)
            {
                _owner = owner;
            }

            protected override void OnAdded(T item)
            {
                item.Parent = _owner;
            }

            protected override void OnRemoved(T item)
            {
                item.Parent = null;
            }
        }

        private ChildList _children;

        public T Parent { get; private set; }

        public ChildList Children
        {
            get { return _children ?? (_children = new ChildList((T)this)); }
        }

        public int NumChildren
        {
            get { return _children == null ? 0 : _children.Count; }
        }

        /// <summary>
        /// Each node type returns a new node of its own type, filled in by DoClone.
        /// </summary>
        public virtual T Clone()
        {
            return null;
        }

        /// <summary>
        /// Copies the children, each by its own Clone, so the copy is a deep one.
        /// </summary>
        protected virtual void DoClone(T destNode)
        {
            if (destNode == null || _children == null)
                return;

            for (T child = _children.First; child != null; child = child.Next)
            {
                T copy = child.Clone();
                if (copy != null)
                    destNode.Children.Add(copy);
            }
        }
    }
}
