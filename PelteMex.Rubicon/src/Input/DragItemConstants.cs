namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Constants used to identify data objects that some specific render atoms want to
    /// allow dragging to.
    /// </summary>
    public static class DragItemTypes
    {        
        /// <summary>
        /// Data format ids; the exact strings must match on both ends of a drag, so changing one
        /// breaks existing drops.
        /// </summary>
        public const string Symbol = "draggable/Symbol";
        public const string Image = "draggable/Image";
        public const string Video = "draggable/Video";
    }

    /// <summary>
    /// Constants used to identify subtypes for dragging to specific atoms.  Source ids are used
    /// to let an atom determine how to treat a drag of an atom type.  Eg, on the drag canvas, we
    /// drag and drop media items, and only want to create certain things (pictures, sound clips, movies, text)
    /// out of the media we drag.
    /// 
    /// For symbols, the drag source is used to specify how to create the symbol definition from the dragged content.
    /// </summary>
    public static class DragItemSources
    {
        /// <summary>
        /// The source for items dragged out of the media window, something on the drag canvas
        /// </summary>
        public const string Media = "dragsource/Media";
        /// <summary>
        /// Source ids keep a separate "dragsource/" prefix so they never collide with the item type
        /// ids.
        /// </summary>
        public const string Symbol = "dragsource/Symbol";
        public const string Web = "dragsource/Web";
    }
}
