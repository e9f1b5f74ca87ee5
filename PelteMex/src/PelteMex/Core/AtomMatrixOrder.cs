namespace PelteMex.Core
{
    /// <summary>
    /// Whether an operation's matrix is applied before (Prepend) or after (Append) the current one.
    /// </summary>
    public enum AtomMatrixOrder
    {
        Prepend = 0,
        Append = 1
    }
}
