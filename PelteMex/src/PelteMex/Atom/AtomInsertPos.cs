namespace PelteMex.Atom
{
    /// <summary>
    /// Where a dragged atom is dropped, in the target's coordinates.
    /// </summary>
    public class AtomInsertPos
    {
        public int X;
        public int Y;

        public AtomInsertPos(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
