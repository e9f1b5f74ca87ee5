namespace PelteMex.Rubicon.Input.DragHandlers
{
    /// <summary>
    /// Indicates the special type of drag operation an AtomInputInterface is communicating via its various
    /// drag filtering methods.  Drag Over can be fired a large number of times, generating noise as we do
    /// special drag drop processing.  Take the type into account when implementing drag operations using
    /// the Rubicon DragItemAtomOutput.  Returning checks here lets us better communicate non-printable drag
    /// specific information.
    /// </summary>
    public enum DragEventType
    {
        /// <summary>
        /// Over fires repeatedly while dragging, so handlers should keep work for it light.
        /// </summary>
        Enter,
        Over,
        Drop,
        Leave
    }
}
