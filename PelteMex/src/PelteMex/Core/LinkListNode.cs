namespace PelteMex.Core
{
    /// <summary>
    /// An item of an intrusive doubly linked list: the item itself carries its links, so moving
    /// along a list or stack needs no wrapper objects.
    /// </summary>
    public class LinkListNode<T> where T : LinkListNode<T>
    {
        public T Next { get; internal set; }
        public T Prev { get; internal set; }

        /// <summary>
        /// The list that holds this item, or null when it stands alone.
        /// </summary>
        public LinkList<T> List { get; internal set; }
    }
}
