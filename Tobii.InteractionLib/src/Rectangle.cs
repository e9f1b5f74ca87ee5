namespace Tobii.InteractionLib
{
    /**
   * Describes an axis-aligned 2D rectangle. It is defined by the x and y coordinates of its top-left
   * corner, and its 'width' extent in the x-direction, and its 'height' extent in the y-direction.
   */
    public struct Rectangle
    {
        /// <summary>
        /// Field order is the layout passed by value to the native interactor calls, so reordering
        /// or adding fields changes what the native side reads.
        /// </summary>
        public float x;
        public float y;
        public float w;
        public float h;

        public Rectangle(float x, float y, float w, float h)
        {
            this.x = x;
            this.y = y;
            this.w = w;
            this.h = h;
        }
    }
}
